/*
 * Builds the relative API paths the app requests, grouped by users, pets, services, orders, agenda
 * and partners. Each is a constant or a method that puts its ids into the path. Free text goes
 * through Uri.EscapeDataString, so characters such as '/' or '?' cannot split the path. Only the
 * path is built here; the base address is given by whoever makes the request.
 */
using System;

namespace QuabeRio.Utils
{
    public static class Constantes
    {
        public const string POST_LOGIN = "/api/usuarios/login";

        /// <summary>
        /// The e-mail is percent-encoded as a whole path segment, so a space becomes %20 and a '/'
        /// becomes %2F instead of adding a segment.
        /// </summary>
        public static string GET_RECUPERAR_SENHA(string email) => $"/api/usuarios/recuperarSenha/{Uri.EscapeDataString(email)}";
        public static string GET_USUARIO(int id) => $"/api/usuarios/buscar/{id}";
        public static string PUT_USUARIO(int id) => $"/api/usuarios/editar/{id}";
        public static string PUT_CONTINUAR_CADASTRO(int id) => $"/api/usuarios/continuarCadastro/{id}";
        public static string PUT_COLABORADOR(int id) => $"/api/usuarios/editarColaborador/{id}";
        public static string PUT_ACEITAR_TERMO(int id) => $"/api/usuarios/aceitarTermo/{id}";
        public static string GET_CARTOES(int usuarioId) => $"/api/usuarios/cartoes/{usuarioId}";
        public static string DELETE_CARTAO(int id) => $"/api/usuarios/deletarCartao/{id}";

        public static string GET_PETS(int usuarioId) => $"/api/pets/listar/{usuarioId}";
        public static string DELETE_PET(int id) => $"/api/pets/deletar/{id}";

        public static string GET_TODOS_SERVICOS_ENQUADRAMENTO(int tipoPet, int enquadramento) => $"/api/servicos/listar/{tipoPet}/{enquadramento}";
        public static string GET_CUPOM(string codigo) => $"/api/servicos/buscarCupom/{Uri.EscapeDataString(codigo)}";
        public static string GET_SEMANA(int pedidoCompraId) => $"/api/servicos/semana/{pedidoCompraId}";
        public static string GET_TIPO_SERVICO(int pedidoCompraId) => $"/api/servicos/tipoServico/{pedidoCompraId}";
        public static string PUT_REAGENDAMENTO(int pedidoAgendaId) => $"/api/servicos/reagendar/{pedidoAgendaId}";

        public static string GET_PEDIDOS(int usuarioId) => $"/api/pedidos/listar/{usuarioId}";
        public static string GET_TODOS_PEDIDOS(int usuarioId) => $"/api/pedidos/abertos/{usuarioId}";
        public static string GET_DETALHES_PEDIDO(int pedidoId) => $"/api/pedidos/detalhes/{pedidoId}";
        public static string GET_PEDIDOS_SEM_AVALIACAO(int usuarioId) => $"/api/pedidos/semAvaliacao/{usuarioId}";
        public static string PUT_AVALIACAO(int pedidoAgendaId, int nota) => $"/api/pedidos/avaliar/{pedidoAgendaId}/{nota}";
        /// <summary>
        /// The complaint goes in the query string, escaped, so a text containing '&amp;' or '='
        /// cannot start another parameter.
        /// </summary>
        public static string PUT_RECLAMACAO(int pedidoCompraId, string reclamacao) => $"/api/pedidos/reclamar/{pedidoCompraId}?reclamacao={Uri.EscapeDataString(reclamacao)}";

        public static string GET_DATAS_AGENDA(int usuarioId) => $"/api/agenda/datas/{usuarioId}";
        /// <summary>
        /// The path puts the user id before the date, the reverse of the parameter order. The
        /// format keeps only year, month and day, so the time of day is dropped.
        /// </summary>
        public static string GET_HORARIOS_AGENDA(DateTime data, int usuarioId) => $"/api/agenda/horarios/{usuarioId}/{data:yyyy-MM-dd}";

        public static string GET_AGENDA(int colaboradorId) => $"/api/colaboradores/agenda/{colaboradorId}";
        public static string GET_DETALHE_AGENDA(int pedidoAgendaId) => $"/api/colaboradores/detalheAgenda/{pedidoAgendaId}";
        /// <summary>
        /// Booking id first, then the partner's id, the same order as in the finish route.
        /// </summary>
        public static string PUT_INICIAR_SERVICO(int pedidoAgendaId, int colaboradorId) => $"/api/colaboradores/iniciarServico/{pedidoAgendaId}/{colaboradorId}";
        public static string GET_CHECKLISTS(int pedidoAgendaId) => $"/api/colaboradores/checklists/{pedidoAgendaId}";
        public static string PUT_FINALIZAR_SERVICO(int pedidoAgendaId, int colaboradorId) => $"/api/colaboradores/finalizarServico/{pedidoAgendaId}/{colaboradorId}";
        public static string GET_AVALIACOES(int colaboradorId) => $"/api/colaboradores/avaliacoes/{colaboradorId}";
        public static string GET_PARTICIPACOES(int colaboradorId) => $"/api/colaboradores/participacoes/{colaboradorId}";
    }
}
