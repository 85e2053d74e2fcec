// Stands in for the app's backend: the customer's orders, ratings, complaints, rescheduling and agenda.
using QuabeRio.Enums;
using QuabeRio.Models;
using static Api.Json;

namespace Api
{
    static class RotasPedidos
    {
        public static void Mapear(RouteGroupBuilder autenticado)
        {
            autenticado.MapGet("/pedidos/listar/{usuarioId}", (int usuarioId, Dados d) =>
                J(d.Pedidos.Where(x => x.UsuarioId == usuarioId).OrderByDescending(x => x.DataCriacao)));

            autenticado.MapGet("/pedidos/detalhes/{pedidoId}", (int pedidoId, Dados d) =>
                d.Pedidos.FirstOrDefault(x => x.Id == pedidoId) is Pedido p ? J(p.PedidoCompra) : Results.NotFound());

            // Itens ainda não finalizados, com os seus agendamentos
            autenticado.MapGet("/pedidos/abertos/{usuarioId}", (int usuarioId, Dados d) =>
                J(d.Pedidos.Where(x => x.UsuarioId == usuarioId).SelectMany(x => x.PedidoCompra).Where(x => x.Finalizado == 0)));

            autenticado.MapGet("/pedidos/semAvaliacao/{usuarioId}", (int usuarioId, Dados d) =>
                J(d.Agendas().Where(x => x.Compra.UsuarioId == usuarioId && x.Agenda.SemAvaliacao).Select(x => x.Agenda)));

            autenticado.MapPut("/pedidos/avaliar/{agendaId}/{nota}", (int agendaId, int nota, Dados d) =>
            {
                var a = d.Agendas().Select(x => x.Agenda).FirstOrDefault(x => x.Id == agendaId);
                if (a == null || !a.SemAvaliacao || nota < 1 || nota > 5) return J(false);
                a.Avaliacao = nota;
                return J(true);
            });

            autenticado.MapPut("/pedidos/reclamar/{compraId}", (int compraId, string reclamacao, Dados d) =>
            {
                var c = d.Compra(compraId);
                if (c == null || c.ReclamacaoRegistrada != 0 || string.IsNullOrWhiteSpace(reclamacao)) return J(false);
                c.ReclamacaoRegistrada = 1;
                d.Reclamacoes[compraId] = reclamacao;
                return J(true);
            });

            autenticado.MapGet("/servicos/semana/{compraId}", (int compraId, Dados d) =>
                d.Compra(compraId) is PedidoCompra c ? J(d.Servico(c.ServicoId).Semana) : Results.NotFound());

            autenticado.MapGet("/servicos/tipoServico/{compraId}", (int compraId, Dados d) =>
                d.Compra(compraId) is PedidoCompra c ? J(c.TipoServico) : Results.NotFound());

            // Uma vez só, para o futuro, num dia e horário de atendimento do serviço e livre
            autenticado.MapPut("/servicos/reagendar/{agendaId}", async (int agendaId, HttpContext c, Dados d) =>
            {
                var r = await c.Ler<Reagendamento>();
                var x = d.Agendas().FirstOrDefault(y => y.Agenda.Id == agendaId);
                if (r == null || x.Agenda == null || x.Agenda.Reagendado > 0 || x.Agenda.StatusPedido != 0 || !(x.Agenda.DataInicial > DateTime.Now) || r.DataInicial <= DateTime.Now)
                    return J(RespostaReagendamento.ERRO);
                var s = d.Servico(x.Compra.ServicoId);
                var hora = r.DataInicial.TimeOfDay;
                if (!Dados.DiaAtendido(s.Semana, r.DataInicial) || hora < TimeSpan.FromHours(8) || (s.TipoServico != 3 && hora + TimeSpan.FromHours(s.Semana.Periodo) > TimeSpan.FromHours(18))
                    || !d.Livre(r.DataInicial, s.Semana.Periodo, x.Agenda))
                    return J(RespostaReagendamento.NAO_DISPONIVEL);
                (x.Agenda.DataInicial, x.Agenda.DataFinal, x.Agenda.Reagendado) = (r.DataInicial, r.DataInicial.AddHours(s.Semana.Periodo), 1);
                return J(RespostaReagendamento.SUCESSO);
            });

            // Agenda do cliente: os dias de hoje em diante com agendamentos, e os serviços de um dia
            autenticado.MapGet("/agenda/datas/{usuarioId}", (int usuarioId, Dados d) =>
                J(d.Agendas().Where(x => x.Compra.UsuarioId == usuarioId && x.Agenda.DataInicial >= DateTime.Today).Select(x => x.Agenda.DataInicial.Value.Date).Distinct().OrderBy(x => x)));

            autenticado.MapGet("/agenda/horarios/{usuarioId}/{data}", (int usuarioId, DateTime data, Dados d) =>
                J(d.Agendas().Where(x => x.Compra.UsuarioId == usuarioId && x.Agenda.DataInicial?.Date == data.Date).OrderBy(x => x.Agenda.DataInicial)
                    .Select(x => new { Servico = x.Agenda.ServicoDescricao, Tipo = x.Compra.TipoServico, Horario = x.Agenda.DataInicial, Pet = d.Usuario(usuarioId).Pet.FirstOrDefault(p => p.Id == x.Compra.PetId)?.Nome })));
        }
    }
}
