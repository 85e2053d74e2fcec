// Stands in for the app's backend: its data in memory, seeded at start, and the helpers its routes share.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using QuabeRio.Models;
using QuabeRio.Utils;

namespace Api
{
    public class Dados
    {
        public readonly SemaphoreSlim Trava = new SemaphoreSlim(1);
        public readonly Dictionary<string, int> Tokens = new Dictionary<string, int>();
        public readonly List<Usuario> Usuarios = new List<Usuario>();
        public readonly List<CartaoPagarMe> Cartoes = new List<CartaoPagarMe>();
        public readonly List<Pedido> Pedidos = new List<Pedido>();
        public readonly List<Solicitacao> Solicitacoes = new List<Solicitacao>();
        public readonly Dictionary<int, string> Reclamacoes = new Dictionary<int, string>();
        public readonly List<(int TipoPet, int Enquadramento, string Categoria, Servico Servico)> Catalogo = new List<(int, int, string, Servico)>();
        public readonly Dictionary<string, (string Descricao, string UrlImagem)> Categorias = new Dictionary<string, (string, string)>
        {
            ["Banho"] = ("Banho e pacotes de banho", "imagem_banho"),
            ["Tosa"] = ("Tosa higiênica e completa", "imagem_tosa"),
            ["Hospedagem"] = ("O dia todo com a gente", "imagem_hospedagem"),
        };
        // CEP (só dígitos) -> endereço e se a região é atendida
        public readonly Dictionary<string, (string Rua, string Bairro, string Cidade, string Uf, bool Atendido)> Ceps = new Dictionary<string, (string, string, string, string, bool)>
        {
            ["20040020"] = ("Avenida Rio Branco", "Centro", "Rio de Janeiro", "RJ", true),
            ["01310100"] = ("Avenida Paulista", "Bela Vista", "São Paulo", "SP", false),
        };
        public readonly List<Raca> Racas = new List<Raca>
        {
            new Raca { Id = 1, TipoPet = TipoPet.Gato, RacaNome = "Siamês", Enquadramento = 1 },
            new Raca { Id = 2, TipoPet = TipoPet.Gato, RacaNome = "Persa", Enquadramento = 1, TamanhoPelo2 = "Pelo longo", Enquadramento2 = 2 },
            new Raca { Id = 3, TipoPet = TipoPet.Gato, RacaNome = "Sem raça definida", Enquadramento = 1 },
            new Raca { Id = 4, TipoPet = TipoPet.Cao, RacaNome = "Poodle", Enquadramento = 1 },
            new Raca { Id = 5, TipoPet = TipoPet.Cao, RacaNome = "Shih Tzu", Enquadramento = 1, TamanhoPelo2 = "Pelo longo", Enquadramento2 = 2 },
            new Raca { Id = 6, TipoPet = TipoPet.Cao, RacaNome = "Vira-lata", Enquadramento = 2 },
            new Raca { Id = 7, TipoPet = TipoPet.Cao, RacaNome = "Labrador", Enquadramento = 3 },
            new Raca { Id = 8, TipoPet = TipoPet.Outro, RacaNome = "Coelho", Enquadramento = 1 },
            new Raca { Id = 9, TipoPet = TipoPet.Outro, RacaNome = "Hamster", Enquadramento = 1 },
        };
        public readonly List<string> Cores = new List<string> { "Branco", "Preto", "Caramelo", "Cinza", "Malhado" };
        public readonly List<string> Pesos = new List<string> { "Até 5 kg", "De 5 a 10 kg", "De 10 a 25 kg", "Acima de 25 kg" };
        public readonly List<string> Alergias = new List<string> { "Nenhuma", "Shampoo", "Perfume", "Outra" };
        public readonly List<string> Perfumes = new List<string> { "Neutro", "Lavanda", "Talco", "Sem perfume" };
        public readonly List<Cupom> Cupons = new List<Cupom>
        {
            new Cupom { Codigo = "DESC10", Valido = 1, DataValidade = DateTime.Today.AddYears(1), Quantidade = 100, TipoCupom = TipoCupom.Percentual, Desconto = 10 },
            new Cupom { Codigo = "MENOS20", Valido = 1, DataValidade = DateTime.Today.AddYears(1), Quantidade = 100, TipoCupom = TipoCupom.Real, Desconto = 20 },
            new Cupom { Codigo = "INVALIDO", Valido = 0, DataValidade = DateTime.Today.AddYears(1), Quantidade = 100, TipoCupom = TipoCupom.Real, Desconto = 20 },
            new Cupom { Codigo = "VENCIDO", Valido = 1, DataValidade = DateTime.Today.AddDays(-30), Quantidade = 100, TipoCupom = TipoCupom.Percentual, Desconto = 15 },
            new Cupom { Codigo = "ESGOTADO", Valido = 1, DataValidade = DateTime.Today.AddYears(1), Quantidade = 0, TipoCupom = TipoCupom.Real, Desconto = 30 },
            new Cupom { Codigo = "EXCLUSIVO", Valido = 1, DataValidade = DateTime.Today.AddYears(1), Quantidade = 10, Cpf = "111.444.777-35", TipoCupom = TipoCupom.Percentual, Desconto = 50 },
        };

        readonly Dictionary<Type, int> ids = new Dictionary<Type, int>();
        public int NovoId<T>() => ids[typeof(T)] = ids.GetValueOrDefault(typeof(T)) + 1;

        public Dados()
        {
            // Serviços para gatos e cães de cada enquadramento (1 pequeno, 2 médio, 3 grande)
            var banho = new Semana { Segunda = 1, Terca = 1, Quarta = 1, Quinta = 1, Sexta = 1, Sabado = 1, Periodo = 1 };
            var tosa = new Semana { Terca = 1, Quarta = 1, Quinta = 1, Sexta = 1, Sabado = 1, Periodo = 2 };
            var dia = new Semana { Segunda = 1, Terca = 1, Quarta = 1, Quinta = 1, Sexta = 1, Sabado = 1, Domingo = 1, Periodo = 10 };
            foreach (var tipo in new[] { TipoPet.Gato, TipoPet.Cao })
                for (var e = 1; e <= 3; e++)
                {
                    var porte = (tipo == TipoPet.Gato ? "gatos" : "cães") + " de porte " + new[] { "pequeno", "médio", "grande" }[e - 1];
                    decimal b = 40 + 20 * e;
                    void S(string cat, string nome, int tipoServico, int qtd, decimal valor, Semana s, string img) =>
                        Catalogo.Add((tipo, e, cat, new Servico { Id = NovoId<Servico>(), Nome = nome, Descricao = $"{nome} para {porte}", UrlImagem = img, Valor = valor, TipoServico = tipoServico, Quantidade = qtd, Semana = s }));
                    S("Banho", "Banho", QuabeRio.Utils.TipoServico.Banho, 1, b, banho, "imagem_banho");
                    S("Banho", "Pacote quinzenal de banho", QuabeRio.Utils.TipoServico.Banho, 2, b * 2 * 0.9m, banho, "imagem_banho");
                    S("Banho", "Pacote mensal de banho", QuabeRio.Utils.TipoServico.Banho, 4, b * 4 * 0.8m, banho, "imagem_banho");
                    S("Tosa", "Tosa", QuabeRio.Utils.TipoServico.Tosa, 1, b + 30, tosa, "imagem_tosa");
                    S("Hospedagem", "Day care", 3, 1, b + 60, dia, "imagem_hospedagem");
                }

            var senha = Hash("segredo1");
            var cliente = new Usuario { Id = NovoId<Usuario>(), Nome = "Maria Cliente", Cpf = "529.982.247-25", DataNascimento = new DateTime(1990, 5, 10), Telefone = "(21) 99999-0000", Cep = "20040-020", Rua = "Avenida Rio Branco", NumeroCasa = "100", Complemento = "Apto 101", Bairro = "Centro", Cidade = "Rio de Janeiro", Uf = "RJ", Email = "cliente@example.com", Senha = senha, CompraPermitida = 1, PossuiCartaoAtivo = 1, CadastroConcluido = 1, DistanciaMaxima = 10, ReferenciaId = 1 };
            var novo = new Usuario { Id = NovoId<Usuario>(), Nome = "Novo Cliente", Cep = "20040-020", Email = "novo@example.com", Senha = senha, CompraPermitida = 1, ReferenciaId = 1 };
            var parceiro = new Usuario { Id = NovoId<Usuario>(), Nome = "Paulo Parceiro", Cpf = "111.444.777-35", Telefone = "(21) 98888-0000", Cep = "20040-020", Rua = "Avenida Rio Branco", NumeroCasa = "200", Bairro = "Centro", Cidade = "Rio de Janeiro", Uf = "RJ", Email = "parceiro@example.com", Senha = senha, TipoConta = TipoConta.Colaborador, CadastroConcluido = 1, ReferenciaId = 1 };
            Usuarios.AddRange(new[] { cliente, novo, parceiro });
            var rex = NovoPet(cliente, new Pet { TipoPet = TipoPet.Cao, Genero = "M", Nome = "Rex", DataNascimento = new DateTime(2019, 3, 1), RacaId = 7, RacaNome = "Labrador", Cor = "Caramelo", Peso = "Acima de 25 kg", Alergia = "Nenhuma", Enquadramento = 3 });
            rex.PreferenciaPet = new PreferenciaPet { PetId = rex.Id, Acessorio = "Colocar gravata", CorAcessorio = "#01AFF0", Perfume = "Lavanda", PeriodoBanho = "Quinzenal", LocalBanho = "Chuveiro", PeriodoTosa = "Mensal" };
            var mimi = NovoPet(cliente, new Pet { TipoPet = TipoPet.Gato, Genero = "F", Nome = "Mimi", DataNascimento = new DateTime(2021, 8, 15), RacaId = 2, RacaNome = "Persa", Cor = "Branco", Peso = "Até 5 kg", Alergia = "Shampoo", Enquadramento = 2 });
            Cartoes.Add(new CartaoPagarMe { Id = NovoId<CartaoPagarMe>(), Descricao = "Cartão pessoal", Bandeira = "Visa", Cpf = cliente.Cpf, Imagem = "imagem_visa", UsuarioId = cliente.Id });

            // Pedido 1: dois serviços já finalizados pelo parceiro (um avaliado, um ainda sem avaliação)
            var hoje = DateTime.Today;
            var p1 = NovoPedido(cliente, hoje.AddDays(-25), TipoPagamento.Dinheiro, null);
            var a1 = Agendar(p1, Servico(rex, "Banho"), rex, hoje.AddDays(-20).AddHours(10)).PedidoAgenda[0];
            var a2 = Agendar(p1, Servico(rex, "Tosa"), rex, hoje.AddDays(-5).AddHours(14)).PedidoAgenda[0];
            Finalizar(a1); Finalizar(a2);
            a1.Avaliacao = 5;
            p1.StatusPagamento = StatusPagamento.Pago; p1.StatusPagamentoDescricao = "Pago";
            // Pedido 2: um banho futuro que ainda pode ser reagendado (num dia de atendimento do banho)
            var futuro = hoje.AddDays(7);
            if (futuro.DayOfWeek == DayOfWeek.Sunday) futuro = futuro.AddDays(1);
            Agendar(NovoPedido(cliente, hoje.AddDays(-2), TipoPagamento.Cartão, 1), Servico(mimi, "Banho"), mimi, futuro.AddHours(10));
            // Pedido 3: um banho de hoje, ainda não iniciado, já reagendado uma vez
            Agendar(NovoPedido(cliente, hoje.AddDays(-1), TipoPagamento.Dinheiro, null), Servico(rex, "Banho"), rex, hoje.AddHours(15)).PedidoAgenda[0].Reagendado = 1;
        }

        public static string Hash(string texto) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(texto)));

        public static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

        public bool Atendido(string cep) => Ceps.TryGetValue(Digitos(cep), out var c) && c.Atendido;

        public Usuario Usuario(int id) => Usuarios.FirstOrDefault(x => x.Id == id);

        public Usuario PorToken(string cabecalho)
        {
            var token = cabecalho?.Replace("Bearer ", "").Trim() ?? "";
            return Tokens.TryGetValue(token, out var id) ? Usuario(id) : null;
        }

        public Servico Servico(int id) => Catalogo.Select(x => x.Servico).FirstOrDefault(x => x.Id == id);

        Servico Servico(Pet pet, string nome) => Catalogo.First(x => x.TipoPet == pet.TipoPet && x.Enquadramento == pet.Enquadramento && x.Servico.Nome == nome).Servico;

        public IEnumerable<(Pedido Pedido, PedidoCompra Compra, PedidoAgenda Agenda)> Agendas() =>
            from p in Pedidos from c in p.PedidoCompra from a in c.PedidoAgenda select (p, c, a);

        public PedidoCompra Compra(int id) => Pedidos.SelectMany(x => x.PedidoCompra).FirstOrDefault(x => x.Id == id);

        /// <summary>Nenhum agendamento guardado ocupa parte do intervalo (o ignorado não conta).</summary>
        public bool Livre(DateTime inicio, int horas, PedidoAgenda ignorar = null) =>
            !Agendas().Any(x => x.Agenda != ignorar && x.Agenda.DataInicial < inicio.AddHours(horas) && inicio < x.Agenda.DataFinal);

        public static bool DiaAtendido(Semana s, DateTime d) => new[] { s.Domingo, s.Segunda, s.Terca, s.Quarta, s.Quinta, s.Sexta, s.Sabado }[(int)d.DayOfWeek] == 1;

        public Pet NovoPet(Usuario dono, Pet pet)
        {
            pet.Id = NovoId<Pet>();
            pet.UsuarioId = dono.Id;
            pet.ReferenciaId = dono.ReferenciaId;
            pet.Imagem = pet.TipoPet == TipoPet.Gato ? "imagem_gato" : pet.TipoPet == TipoPet.Cao ? "imagem_cao" : "imagem_pet";
            dono.Pet.Add(pet);
            return pet;
        }

        public Pedido NovoPedido(Usuario u, DateTime data, TipoPagamento tipo, int? cartao)
        {
            var p = new Pedido { Id = NovoId<Pedido>(), DataCriacao = data, TipoPagamento = (int)tipo, CartaoPagarMeId = cartao, NumeroParcelas = 1, UsuarioId = u.Id, ReferenciaId = u.ReferenciaId };
            (p.StatusPagamento, p.StatusPagamentoDescricao) = tipo == TipoPagamento.Cartão ? (StatusPagamento.Pago, "Pago") : (StatusPagamento.Pendente, "Pendente");
            Pedidos.Add(p);
            return p;
        }

        /// <summary>Um item do pedido para o serviço e o pet, com um agendamento por data, atendido pelo parceiro.</summary>
        public PedidoCompra Agendar(Pedido p, Servico s, Pet pet, params DateTime[] datas)
        {
            var parceiro = Usuarios.First(x => x.TipoConta == TipoConta.Colaborador);
            var c = new PedidoCompra { Id = NovoId<PedidoCompra>(), FormaPagamento = p.TipoPagamento == 0 ? "Cartão de crédito" : "Dinheiro", ServicoDescricao = s.Nome, Valor = s.Valor, UrlImagem = s.UrlImagem, TipoServico = s.TipoServico, ReferenciaId = p.ReferenciaId, UsuarioId = p.UsuarioId, PedidoId = p.Id, ServicoId = s.Id, PetId = pet.Id };
            c.OS = 1000 + c.Id;
            for (var i = 0; i < datas.Length; i++)
                c.PedidoAgenda.Add(new PedidoAgenda
                {
                    Id = NovoId<PedidoAgenda>(), ServicoDescricao = datas.Length == 1 ? s.Nome : $"{i + 1}º item do {s.Nome}",
                    DataInicial = datas[i], DataFinal = datas[i].AddHours(s.Semana.Periodo), Colaborador = parceiro.Nome, ColaboradorId = parceiro.Id,
                    StatusPedidoDescricao = c.StatusPedidoDescricao, ValorServico = Math.Round(s.Valor / datas.Length, 2), DataCriacao = p.DataCriacao,
                    Visivel = 1, Ativo = 1, ReferenciaId = p.ReferenciaId, PedidoCompraId = c.Id
                });
            p.PedidoCompra.Add(c);
            p.ValorTotal += s.Valor;
            return c;
        }

        public void Finalizar(PedidoAgenda a)
        {
            a.StatusPedido = StatusPedido.Concluido;
            a.StatusPedidoDescricao = "Concluído";
            a.Finalizado = 1;
            var c = Compra(a.PedidoCompraId);
            if (c.PedidoAgenda.All(x => x.Finalizado == 1))
                (c.Finalizado, c.StatusPedido, c.StatusPedidoDescricao) = (1, StatusPedido.Concluido, "Concluído");
        }
    }

    static class Json
    {
        static readonly JsonSerializerSettings config = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        public static IResult J(object o) => Results.Text(JsonConvert.SerializeObject(o, config), "application/json");

        public static async Task<T> Ler<T>(this HttpContext c) => JsonConvert.DeserializeObject<T>(await new StreamReader(c.Request.Body).ReadToEndAsync());

        /// <summary>O usuário do token (rotas do grupo autenticado).</summary>
        public static Usuario Eu(this HttpContext c) => (Usuario)c.Items["usuario"];
    }
}
