using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Aparelho;
using Api;
using Jarvis.Connections.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Plugin.LatestVersion;
using QuabeRio.Utils;
using Xunit;

namespace Tests
{
    /// <summary>Entrar no aplicativo e a conta do cliente (issue 5), pelo aparelho contra a Api.</summary>
    public class ContaTests : IDisposable
    {
        readonly string dados = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose() => File.Delete(dados);

        static string Rodar(Celular c, params string[] comandos)
        {
            string tela = null;
            foreach (var comando in comandos) tela = c.Executar(comando);
            return tela;
        }

        Celular Entrar(string email, string api = null)
        {
            var c = new Celular(dados, api);
            Rodar(c, "tap ENTRAR", "fill e-mail = " + email, "fill senha = segredo1", "tap ENTRAR");
            return c;
        }

        static WebApplication NovaApi() => Task.Run(() => Servidor.IniciarAsync()).GetAwaiter().GetResult();

        static Dados DadosDa(WebApplication api) => api.Services.GetRequiredService<Dados>();

        static void Parar(WebApplication api) => Task.Run(() => api.StopAsync()).GetAwaiter().GetResult();

        [Fact]
        public void Introducao_EntrarAbreOLoginNoLugarDela()
        {
            using var c = new Celular(dados);
            Assert.Contains("== Introdução ==", c.Tela());
            Assert.Contains("== Login ==", c.Executar("tap ENTRAR"));
            Assert.Contains("(aplicativo em segundo plano)", c.Executar("back"));
        }

        [Fact]
        public void Login_ClienteChegaAoMenuSalvaAsCredenciaisELimpaAPilha()
        {
            using var c = Entrar("cliente@example.com");
            Assert.Contains("Meus Pedidos", c.Executar("back"));
            Assert.Contains("\"" + Validar.SHA1Encode("segredo1") + "\"", File.ReadAllText(dados));
            Assert.Contains("cliente@example.com", File.ReadAllText(dados));
            Assert.Contains("(aplicativo em segundo plano)", c.Executar("back"));
        }

        [Fact]
        public void Login_EmailInvalidoSenhaVaziaECredenciaisErradasDaoSeusAlertas()
        {
            using var c = new Celular(dados);
            Assert.Contains("Informe um e-mail válido", Rodar(c, "tap ENTRAR", "fill e-mail = cliente", "tap ENTRAR"));
            Assert.Contains("Informe uma senha.", Rodar(c, "answer OK", "fill e-mail = cliente@example.com", "tap ENTRAR"));
            Assert.Contains("Usuário ou senha inválidos", Rodar(c, "answer OK", "fill senha = errada1", "tap ENTRAR"));
            Assert.Contains("== Login ==", c.Executar("answer OK"));
        }

        [Fact]
        public void Login_ParceiroVaiAoTermoEnquantoNaoOAceitaDepoisAoSeuMenu()
        {
            var api = NovaApi();
            try
            {
                using (var c = Entrar("parceiro@example.com", Servidor.Url(api)))
                    Assert.Contains("== Termo de Parceria ==", c.Tela());
                File.Delete(dados);
                DadosDa(api).Usuarios.Single(u => u.Email == "parceiro@example.com").TermoAceito = true;
                using (var c = Entrar("parceiro@example.com", Servidor.Url(api)))
                    Assert.Contains("Atendimentos previstos", c.Tela());
            }
            finally { Parar(api); }
        }

        [Fact]
        public void Login_LinksAbremEsqueciMinhaSenhaECriarMinhaConta()
        {
            using var c = new Celular(dados);
            Assert.Contains("== Esqueci minha senha ==", Rodar(c, "tap ENTRAR", "tap Esqueci minha senha"));
            Assert.Contains("== Informações do usuário ==", Rodar(c, "back", "tap Criar minha conta"));
        }

        [Fact]
        public void LoginAutomatico_OProximoInicioEntraComAsCredenciaisSalvas()
        {
            Entrar("novo@example.com").Dispose();
            using var c = new Celular(dados);
            Assert.Contains("Meus Pedidos", c.Tela());
            Assert.NotNull(HttpAdapter.Token);
        }

        [Fact]
        public void LoginAutomatico_CredenciaisRecusadasAbremOLogin()
        {
            File.WriteAllText(dados, JsonConvert.SerializeObject(new { Email = "cliente@example.com", Senha = Validar.SHA1Encode("outra123") }));
            using var c = new Celular(dados);
            Assert.Contains("== Login ==", c.Tela());
            Assert.Null(HttpAdapter.Token);
        }

        [Fact]
        public void EsqueciMinhaSenha_EmailConhecidoRecebeNovaSenhaQueEntra()
        {
            using var c = new Celular(dados);
            var saida = new StringWriter();
            var antes = Console.Out;
            Console.SetOut(saida);
            string tela;
            try { tela = Rodar(c, "tap ENTRAR", "tap Esqueci minha senha", "fill E-mail = cliente@example.com", "tap ENVIAR"); }
            finally { Console.SetOut(antes); }
            Assert.Contains("Sua nova senha foi enviada para o e-mail informado.", tela);
            Assert.Contains("== Login ==", c.Executar("answer OK"));
            var senha = Regex.Match(saida.ToString(), "nova senha de acesso é: (\\S+)").Groups[1].Value;
            Assert.Contains("Usuário ou senha inválidos", Rodar(c, "fill e-mail = cliente@example.com", "fill senha = segredo1", "tap ENTRAR"));
            Assert.Contains("Meus Pedidos", Rodar(c, "answer OK", "fill senha = " + senha, "tap ENTRAR"));
        }

        [Fact]
        public void EsqueciMinhaSenha_EmailInvalidoEEmailDesconhecido()
        {
            using var c = new Celular(dados);
            Assert.Contains("Informe um e-mail válido", Rodar(c, "tap ENTRAR", "tap Esqueci minha senha", "fill E-mail = cliente", "tap ENVIAR"));
            var tela = Rodar(c, "answer OK", "fill E-mail = ninguem@example.com", "tap ENVIAR");
            Assert.Contains("Não foi encontranda nenhuma conta com este e-mail", tela);
            Assert.Contains("== Esqueci minha senha ==", c.Executar("answer OK"));
        }

        string[] FormularioConta(string email, string cep) => new[] { "tap ENTRAR", "tap Criar minha conta", "fill Nome = Ana", "fill E-mail = " + email,
            "fill CEP = " + cep, "fill Telefone = 21977776666", "fill Senha = segredo2", "fill Confirmar senha = segredo2", "tap CRIAR CONTA" };

        [Fact]
        public void CriarConta_CadastroConcluidoEntraSozinho()
        {
            using var c = new Celular(dados);
            Assert.Contains("== Termos de Uso ==", Rodar(c, FormularioConta("ana@example.com", "20040020")));
            var tela = Rodar(c, "tap Eu concordo", "tap CONCLUIR");
            Assert.Contains("== Cadastro concluído ==", tela);
            Assert.DoesNotContain("-- alerta --", tela);
            Assert.Contains("Meus Pedidos", c.Executar("tap OK"));
            Assert.Contains(Validar.SHA1Encode("segredo2"), File.ReadAllText(dados));
            Assert.Contains("(aplicativo em segundo plano)", c.Executar("back"));
        }

        [Fact]
        public void CriarConta_CamposObrigatoriosEmailTamanhoEConfirmacaoDaSenha()
        {
            using var c = new Celular(dados);
            var tela = Rodar(c, "tap ENTRAR", "tap Criar minha conta", "tap CRIAR CONTA");
            Assert.Equal(5, Regex.Matches(tela, "Este campo é obrigatório").Count);
            tela = Rodar(c, "fill Nome = Ana", "fill E-mail = ana", "fill CEP = 20040020", "fill Senha = 12345", "fill Confirmar senha = 54321", "tap CRIAR CONTA");
            Assert.Contains("E-mail inválido", tela);
            Assert.Contains("A senha deve ter pelo menos 6 caracteres", Rodar(c, "fill E-mail = ana@example.com", "tap CRIAR CONTA"));
            tela = Rodar(c, "fill Senha = 123456", "tap CRIAR CONTA");
            Assert.Equal(2, Regex.Matches(tela, "As senhas não conferem").Count);
            Assert.Contains("== Termos de Uso ==", Rodar(c, "fill Senha = 54321a", "fill Confirmar senha = 54321a", "tap CRIAR CONTA"));
        }

        [Fact]
        public void CriarConta_TermoNaoMarcadoEmailExistenteECepNaoAtendido()
        {
            using var c = new Celular(dados);
            Assert.Contains("Por favor, leia e aceite os Termos de Uso.", Rodar(c, FormularioConta("novo@example.com", "01310100").Append("tap CONCLUIR").ToArray()));
            Assert.Contains("E-mail já cadastrado.", Rodar(c, "answer OK", "tap Eu concordo", "tap CONCLUIR"));
            var tela = Rodar(c, "answer OK", "tap VOLTAR", "fill E-mail = ana@example.com", "tap CRIAR CONTA", "tap CONCLUIR");
            Assert.Contains("== Cadastro concluído ==", tela);
            Assert.Contains("Em seu CEP ainda não tem atendimento", tela);
            Assert.Contains("Meus Pedidos", Rodar(c, "answer OK", "tap OK"));
        }

        [Fact]
        public void CriarConta_SemAApiMostraOQuadroDeErro()
        {
            var api = NovaApi();
            Parar(api);
            using var c = new Celular(dados, Servidor.Url(api));
            var tela = Rodar(c, "tap ENTRAR", "tap Criar minha conta");
            Assert.Contains("Ops! Tente novamente.", tela);
            Assert.DoesNotContain("(CRIAR CONTA)", tela);
        }

        string[] AbrirContinuarCadastro() => new[] { "tap ENTRAR", "fill e-mail = novo@example.com", "fill senha = segredo1", "tap ENTRAR", "item 5", "answer SIM" };

        [Fact]
        public void ContinuarCadastro_ComPetSalvaRecarregaEOMenuSabe()
        {
            var api = NovaApi();
            try
            {
                using var c = new Celular(dados, Servidor.Url(api));
                Assert.Contains("[Rua] Avenida Rio Branco", Rodar(c, AbrirContinuarCadastro()));
                var tela = Rodar(c, "fill Data de nascimento = 28022000", "fill Celular = 21999998888", "tap Cadastrar PET", "pick Espécie = Cão",
                    "fill textNomePet = Bob", "fill textDataNascimentoPet = 01012020", "pick Raça = Shih Tzu", "pick Tamanho do pelo = Pelo longo",
                    "pick Cor da pelagem = Preto", "pick Peso = Até 5 kg", "pick Alergia = Outra", "fill textAlergia = Pólen", "tap FINALIZAR CADASTRO");
                Assert.Contains("Cadastro concluído com sucesso.", tela);
                Assert.Contains("Opções", Rodar(c, "answer OK", "item 5"));
                var novo = DadosDa(api).Usuarios.Single(u => u.Email == "novo@example.com");
                Assert.Equal((1, "(21) 9 9999 8888", "SN"), (novo.CadastroConcluido, novo.Telefone, novo.NumeroCasa));
                var pet = Assert.Single(novo.Pet);
                Assert.Equal(("Bob", "Shih Tzu", 2, "Pólen", TipoPet.Cao), (pet.Nome, pet.RacaNome, pet.Enquadramento, pet.Alergia, pet.TipoPet));
            }
            finally { Parar(api); }
        }

        [Fact]
        public void ContinuarCadastro_CepDesconhecidoEDadosObrigatorios()
        {
            using var c = new Celular(dados);
            var tela = Rodar(c, AbrirContinuarCadastro().Append("fill CEP = 99999999").ToArray());
            Assert.Contains("CEP não encontrado", tela);
            tela = Rodar(c, "answer OK", "fill CEP = 2004002", "tap FINALIZAR CADASTRO");
            Assert.Equal(2, Regex.Matches(tela, "Este campo é obrigatório").Count);
            Assert.Contains("Data inválida", Rodar(c, "fill Data de nascimento = 31022000", "fill Celular = 21999998888", "tap FINALIZAR CADASTRO"));
            tela = Rodar(c, "fill Data de nascimento = 28022000", "tap FINALIZAR CADASTRO");
            Assert.Equal(4, Regex.Matches(tela, "Este campo é obrigatório").Count);
            tela = Rodar(c, "fill CEP = 20040020", "tap Cadastrar PET", "tap FINALIZAR CADASTRO");
            Assert.Equal(7, Regex.Matches(tela, "Este campo é obrigatório").Count);
            Assert.Contains("[Nome] Novo Cliente", tela);
        }

        [Fact]
        public void ContinuarCadastro_CepNaoAtendidoAvisaESalva()
        {
            using var c = new Celular(dados);
            var tela = Rodar(c, AbrirContinuarCadastro().Concat(new[] { "fill CEP = 01310100", "fill Data de nascimento = 28022000", "fill Celular = 21999998888", "tap FINALIZAR CADASTRO" }).ToArray());
            Assert.Contains("Cadastro concluído, porém em seu CEP ainda não tem atendimento.", tela);
            Assert.Contains("Meus Pedidos", c.Executar("answer OK"));
        }

        string[] AbrirMeuCadastro() => new[] { "back", "item 5", "answer Meu cadastro" };

        [Fact]
        public void InformacoesPessoais_SalvaENovaSenhaEntraNoProximoInicio()
        {
            var api = NovaApi();
            try
            {
                using (var c = Entrar("cliente@example.com", Servidor.Url(api)))
                {
                    var tela = Rodar(c, AbrirMeuCadastro().Concat(new[] { "fill Telefone = 21988887777", "fill CEP = 01310100" }).ToArray());
                    Assert.Contains("[Rua] Avenida Paulista", tela);
                    Assert.Contains("[nº] \n", tela.Replace("\r", ""));
                    tela = Rodar(c, "fill nº = 55", "tap Alterar senha", "fill Nova senha = novasenha", "fill Confirmar nova senha = novasenha", "tap SALVAR");
                    Assert.Contains("Informações alteradas com sucesso.", tela);
                }
                var cliente = DadosDa(api).Usuarios.Single(u => u.Email == "cliente@example.com");
                Assert.Equal(("21988887777", "01310-100", "Avenida Paulista", "55", 0), (cliente.Telefone, cliente.Cep, cliente.Rua, cliente.NumeroCasa, cliente.CompraPermitida));
                Assert.Contains(Validar.SHA1Encode("novasenha"), File.ReadAllText(dados));
                using var c2 = new Celular(dados, Servidor.Url(api));
                Assert.Contains("Meus Pedidos", c2.Tela());
            }
            finally { Parar(api); }
        }

        [Fact]
        public void InformacoesPessoais_CamposObrigatoriosCepESenha()
        {
            using var c = Entrar("cliente@example.com");
            Assert.Contains("Informe o seu telefone.", Rodar(c, AbrirMeuCadastro().Concat(new[] { "fill Telefone = ", "tap SALVAR" }).ToArray()));
            Assert.Contains("Informe o seu CEP.", Rodar(c, "answer OK", "fill Telefone = 21988887777", "fill CEP = ", "tap SALVAR"));
            Assert.Contains("Informe a sua rua.", Rodar(c, "answer OK", "fill CEP = 0131010", "tap SALVAR"));
            Assert.Contains("Informe o seu bairro.", Rodar(c, "answer OK", "fill Rua = Rua A", "tap SALVAR"));
            Assert.Contains("Informe a sua cidade.", Rodar(c, "answer OK", "fill Bairro = B", "tap SALVAR"));
            Assert.Contains("Informe o seu estado.", Rodar(c, "answer OK", "fill Cidade = C", "tap SALVAR"));
            var tela = Rodar(c, "answer OK", "fill UF = RJ", "tap SALVAR");
            Assert.Contains("Informe o seu CEP\n", tela.Replace("\r", ""));
            Assert.Contains("CEP não encontrado", Rodar(c, "answer OK", "fill CEP = 99999999"));
            Assert.Contains("[nº] 12\n", Rodar(c, "answer OK", "fill CEP = 20040020", "fill nº = 12", "fill nº = 12-").Replace("\r", ""));
            Assert.Contains("Informe a nova senha de acesso.", Rodar(c, "tap Alterar senha", "tap SALVAR"));
            Assert.Contains("A nova senha deve ter pelo menos 6 caracteres.", Rodar(c, "answer OK", "fill Nova senha = 12345", "tap SALVAR"));
            Assert.Contains("Confirme a nova senha de acesso.", Rodar(c, "answer OK", "fill Nova senha = 123456", "tap SALVAR"));
            Assert.Contains("As senhas não conferem.", Rodar(c, "answer OK", "fill Confirmar nova senha = 654321", "tap SALVAR"));
            Assert.Contains(Validar.SHA1Encode("segredo1"), File.ReadAllText(dados));
        }

        [Fact]
        public void Sair_LimpaAsCredenciaisMostraOLoginEOProximoInicioAIntroducao()
        {
            using (var c = Entrar("cliente@example.com"))
            {
                Assert.Contains("== Login ==", Rodar(c, "back", "item 9"));
                Assert.Contains("(aplicativo em segundo plano)", c.Executar("back"));
            }
            Assert.Equal("{}", File.ReadAllText(dados));
            using var c2 = new Celular(dados);
            Assert.Contains("== Introdução ==", c2.Tela());
        }

        [Fact]
        public void Versao_NovaNaLojaPerguntaESimAbreALoja()
        {
            CrossLatestVersion.Current.StoreVersion = "1.1.0";
            try
            {
                using var c = new Celular(dados);
                Assert.Contains("Há uma nova versão disponível. Deseja fazer o download agora?", c.Tela());
                Assert.Contains("{loja de aplicativos aberta}", c.Executar("answer Sim"));
            }
            finally
            {
                CrossLatestVersion.Current.StoreVersion = CrossLatestVersion.Current.InstalledVersion;
                CrossLatestVersion.Current.StoreOpened = false;
            }
        }

        [Fact]
        public void Versao_AInstaladaNaoPergunta()
        {
            using var c = new Celular(dados);
            Assert.DoesNotContain("nova versão", c.Tela());
        }

        [Fact]
        public void Retomar_SoSemCredenciaisDescartaOToken()
        {
            using var c = Entrar("cliente@example.com");
            Rodar(c, "back", "sleep", "resume");
            Assert.NotNull(HttpAdapter.Token);
            c.Executar("item 9");
            Assert.NotNull(HttpAdapter.Token);
            Rodar(c, "sleep", "resume");
            Assert.Null(HttpAdapter.Token);
        }
    }
}
