// Stands in for the app's backend: the partner's agenda, starting and finishing a service, ratings and receivables.
using System.Globalization;
using QuabeRio.Models;
using QuabeRio.Utils;
using static Api.Json;

namespace Api
{
    static class RotasColaborador
    {
        static readonly NumberFormatInfo real = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };

        public static void Mapear(RouteGroupBuilder autenticado)
        {
            autenticado.MapGet("/colaboradores/agenda/{colaboradorId}", (int colaboradorId, Dados d) =>
                J(d.Agendas().Select(x => x.Agenda).Where(x => x.ColaboradorId == colaboradorId && x.Finalizado == 0).OrderBy(x => x.DataInicial)));

            autenticado.MapGet("/colaboradores/detalheAgenda/{agendaId}", (int agendaId, Dados d) =>
            {
                var (_, c, a) = d.Agendas().FirstOrDefault(x => x.Agenda.Id == agendaId);
                if (a == null) return Results.NotFound();
                var u = d.Usuario(c.UsuarioId);
                return J(new
                {
                    a.Id, a.ServicoDescricao, a.DataInicial, a.DataFinal, a.StatusPedido, a.StatusPedidoDescricao, a.Finalizado, a.PedidoCompraId,
                    PedidoCompra = new
                    {
                        c.Id, c.OS, c.ServicoDescricao, c.TipoServico,
                        Cliente = new { u.Nome, u.Telefone, u.Cep, u.Rua, u.NumeroCasa, u.Complemento, u.Bairro, u.Cidade, u.Uf },
                        Pet = u.Pet.FirstOrDefault(x => x.Id == c.PetId)
                    }
                });
            });

            // Só o parceiro do agendamento, no dia dele ou depois, e uma vez
            autenticado.MapPut("/colaboradores/iniciarServico/{agendaId}/{colaboradorId}", (int agendaId, int colaboradorId, Dados d) =>
            {
                var a = d.Agendas().Select(x => x.Agenda).FirstOrDefault(x => x.Id == agendaId && x.ColaboradorId == colaboradorId);
                if (a?.StatusPedido != StatusPedido.EmAberto || a.DataInicial?.Date > DateTime.Today) return J(false);
                (a.StatusPedido, a.StatusPedidoDescricao) = (StatusPedido.EmAndamento, "Em Andamento");
                var c = d.Compra(a.PedidoCompraId);
                (c.StatusPedido, c.StatusPedidoDescricao) = (StatusPedido.EmAndamento, "Em Andamento");
                return J(true);
            });

            autenticado.MapGet("/colaboradores/checklists/{agendaId}", (int agendaId, Dados d) =>
            {
                var c = d.Agendas().FirstOrDefault(x => x.Agenda.Id == agendaId).Compra;
                if (c == null) return Results.NotFound();
                var itens = new List<string> { "Pet conferido com o pedido", "Preferências do tutor atendidas" };
                itens.Add(c.TipoServico == 3 ? "Pet alimentado e com água" : c.TipoServico == QuabeRio.Utils.TipoServico.Tosa ? "Tosa conforme o combinado" : "Pet limpo e seco");
                itens.Add("Pet entregue ao tutor");
                return J(itens.Select(x => new Checklist { Titulo = x }));
            });

            // Só um serviço iniciado, pelo seu parceiro
            autenticado.MapPut("/colaboradores/finalizarServico/{agendaId}/{colaboradorId}", (int agendaId, int colaboradorId, Dados d) =>
            {
                var a = d.Agendas().Select(x => x.Agenda).FirstOrDefault(x => x.Id == agendaId && x.ColaboradorId == colaboradorId);
                if (a?.StatusPedido != StatusPedido.EmAndamento) return J(false);
                d.Finalizar(a);
                return J(true);
            });

            autenticado.MapGet("/colaboradores/avaliacoes/{colaboradorId}", (int colaboradorId, Dados d) =>
                J(d.Agendas().Where(x => x.Agenda.ColaboradorId == colaboradorId && x.Agenda.Finalizado == 1 && x.Agenda.Avaliacao.HasValue)
                    .Select(x => new { x.Agenda.Id, Image = x.Compra.UrlImagem, x.Agenda.ServicoDescricao, Nota = x.Agenda.Avaliacao.Value })));

            // Recebíveis por mês, dos serviços finalizados
            autenticado.MapGet("/colaboradores/participacoes/{colaboradorId}", (int colaboradorId, Dados d) =>
                J(d.Agendas().Where(x => x.Agenda.ColaboradorId == colaboradorId && x.Agenda.Finalizado == 1)
                    .GroupBy(x => new DateTime(x.Agenda.DataInicial.Value.Year, x.Agenda.DataInicial.Value.Month, 1)).OrderByDescending(g => g.Key)
                    .Select(g => new Recebivel
                    {
                        MesAno = g.Key.ToString("MM/yyyy"),
                        Total = "R$ " + g.Sum(x => x.Agenda.ValorServico).ToString("#,##0.00", real),
                        Participacoes = g.OrderBy(x => x.Agenda.DataInicial).Select(x => new Participacao { Id = x.Compra.OS, ServicoDescricao = x.Agenda.ServicoDescricao, Valor = x.Agenda.ValorServico, DataServicoFormatada = x.Agenda.DataInicial.Value.ToString("dd/MM/yyyy HH:mm") }).ToList()
                    })));
        }
    }
}
