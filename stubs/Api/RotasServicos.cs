// Stands in for the app's backend: the catalogue, coverage, free times, orders with coupons and payment, and cards.
using QuabeRio.Enums;
using QuabeRio.Models;
using QuabeRio.PagarMe;
using QuabeRio.Utils;
using static Api.Json;

namespace Api
{
    static class RotasServicos
    {
        public static void Mapear(RouteGroupBuilder autenticado)
        {
            autenticado.MapGet("/servicos/listar/{tipoPet}/{enquadramento}", (int tipoPet, int enquadramento, Dados d) =>
                J(d.Catalogo.Where(x => x.TipoPet == tipoPet && x.Enquadramento == enquadramento).GroupBy(x => x.Categoria)
                    .Select(g => new Categoria { Nome = g.Key, Descricao = d.Categorias[g.Key].Descricao, UrlImagem = d.Categorias[g.Key].UrlImagem, Servico = g.Select(x => x.Servico).ToList() })));

            autenticado.MapGet("/servicos/verificarAtendimento/{usuarioId}", (int usuarioId, Dados d) =>
                d.Usuario(usuarioId) is Usuario u ? J(new Operacao { sucesso = d.Atendido(u.Cep) }) : Results.NotFound());

            // Horários de início livres das 08:00 às 18:00, de Periodo em Periodo horas, fora dos intervalos
            // enviados (minutos desde a meia-noite) e dos agendamentos guardados do dia
            autenticado.MapPost("/servicos/buscarHorarios/{usuarioId}", async (HttpContext c, Dados d) =>
            {
                var h = await c.Ler<Horarios>();
                if (h == null) return Results.BadRequest();
                var periodo = TimeSpan.FromHours(Math.Max(1, h.Periodo));
                var livres = new List<TimeSpan>();
                for (var t = TimeSpan.FromHours(8); t + periodo <= TimeSpan.FromHours(18); t += periodo)
                    if (d.Livre(h.DataServico.Date + t, (int)periodo.TotalHours) && !h.Existentes.Any(x => x.Inicial < (t + periodo).TotalMinutes && t.TotalMinutes < x.Final))
                        livres.Add(t);
                return J(livres);
            });

            autenticado.MapGet("/servicos/buscarCupom/{codigo}", (string codigo, Dados d) =>
                d.Cupons.FirstOrDefault(x => x.Codigo.Equals(codigo.Trim(), StringComparison.OrdinalIgnoreCase)) is Cupom cupom ? J(cupom) : Results.NotFound());

            autenticado.MapPost("/servicos/adicionar_pedido", async (HttpContext c, Dados d) =>
            {
                var eu = c.Eu();
                var pedido = await c.Ler<Pedido>();
                if (!(pedido?.PedidoCompra.Count > 0)) return J(RespostaPedido.ERRO);
                if (string.IsNullOrWhiteSpace(eu.Telefone)) return J(RespostaPedido.ERRO_TELEFONE);
                var itens = pedido.PedidoCompra.Select(x => (Servico: d.Servico(x.ServicoId), Pet: eu.Pet.FirstOrDefault(p => p.Id == x.PetId), Datas: x.PedidoAgenda.Select(a => a.DataInicial).ToList())).ToList();
                if (itens.Any(i => i.Servico == null || i.Pet == null || i.Datas.Count != i.Servico.Quantidade
                        || i.Datas.Any(x => !(x > DateTime.Now) || !Dados.DiaAtendido(i.Servico.Semana, x.Value) || !d.Livre(x.Value, i.Servico.Semana.Periodo))))
                    return J(RespostaPedido.ERRO);
                var cartao = pedido.TipoPagamento == (int)TipoPagamento.Cartão ? d.Cartoes.FirstOrDefault(x => x.Id == pedido.CartaoPagarMeId && x.UsuarioId == eu.Id) : null;
                if (pedido.TipoPagamento == (int)TipoPagamento.Cartão && cartao == null) return J(RespostaPedido.ERRO);

                // O desconto vem do cupom guardado, só se ele puder ser usado por este cliente
                var total = itens.Sum(x => x.Servico.Valor);
                var cupom = d.Cupons.FirstOrDefault(x => x.Codigo.Equals(pedido.CodigoCupom ?? "", StringComparison.OrdinalIgnoreCase)
                    && x.Valido == 1 && x.DataValidade >= DateTime.Now && x.Quantidade > 0 && (string.IsNullOrEmpty(x.Cpf) || x.Cpf == eu.Cpf));
                var desconto = cupom == null ? 0 : Math.Min(total, cupom.TipoCupom == TipoCupom.Percentual ? Math.Round(total * cupom.Desconto / 100, 2) : cupom.Desconto);

                // Cobrança do cartão (stand-in)
                if (pedido.TipoPagamento == (int)TipoPagamento.Cartão && !Servidor.CobrancaAprova) return J(RespostaPedido.NEGADO);

                var novo = d.NovoPedido(eu, DateTime.Now, (TipoPagamento)pedido.TipoPagamento, cartao?.Id);
                novo.NumeroParcelas = cartao == null ? 1 : Math.Clamp(pedido.NumeroParcelas, 1, 3);
                foreach (var i in itens)
                    d.Agendar(novo, i.Servico, i.Pet, i.Datas.Select(x => x.Value).ToArray());
                (novo.Desconto, novo.CodigoCupom) = (desconto, cupom?.Codigo);
                if (cupom != null) cupom.Quantidade--;
                return J(RespostaPedido.PAGO);
            });

            autenticado.MapGet("/usuarios/cartoes/{usuarioId}", (int usuarioId, Dados d) => J(d.Cartoes.Where(x => x.UsuarioId == usuarioId)));

            autenticado.MapPost("/usuarios/cadastrar_cartao", async (HttpContext c, Dados d) =>
            {
                var novo = await c.Ler<CriarCartaoPagarMe>();
                var numero = Dados.Digitos(novo?.card_number);
                var validade = Dados.Digitos(novo?.card_expiration_date);
                if (numero.Length < 13 || numero.Length > 19 || validade.Length != 4 || Dados.Digitos(novo.card_cvv).Length is < 3 or > 4
                    || string.IsNullOrWhiteSpace(novo.card_holder_name) || novo.dados == null
                    || !int.TryParse(validade[..2], out var mes) || mes < 1 || mes > 12 || new DateTime(2000 + int.Parse(validade[2..]), mes, 1).AddMonths(1) <= DateTime.Today)
                    return J(false);
                var bandeira = numero[0] == '4' ? "Visa" : numero[0] == '5' ? "Mastercard" : numero[0] == '3' ? "Amex" : "Outra";
                var eu = c.Eu();
                d.Cartoes.Add(new CartaoPagarMe { Id = d.NovoId<CartaoPagarMe>(), Descricao = novo.dados.Descricao, Cpf = novo.dados.Cpf, Bandeira = bandeira, Imagem = "imagem_" + bandeira.ToLower(), UsuarioId = eu.Id });
                eu.PossuiCartaoAtivo = 1;
                return J(true);
            });

            autenticado.MapDelete("/usuarios/deletarCartao/{id}", (int id, HttpContext c, Dados d) =>
            {
                var eu = c.Eu();
                var apagado = d.Cartoes.RemoveAll(x => x.Id == id && x.UsuarioId == eu.Id) > 0;
                eu.PossuiCartaoAtivo = d.Cartoes.Any(x => x.UsuarioId == eu.Id) ? 1 : 0;
                return J(apagado);
            });
        }
    }
}
