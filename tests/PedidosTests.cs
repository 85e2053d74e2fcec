/*
 * Drives the logged-in client through orders, ratings, complaints, rescheduling, the agenda and
 * the contact form. Each test sends phone commands through Sessao and then inspects the Api's
 * Dados directly. Dates are taken relative to today, so they line up with the seeded past and
 * future bookings. The helpers add purchases straight into Dados in the middle of a test, so the
 * open app sees data it did not create.
 */
using System;
using System.Linq;
using QuabeRio.Models;
using QuabeRio.Utils;
using Xunit;

namespace Tests
{
    public class PedidosTests
    {
        /// <summary>
        /// Looks the pet up by name among client 1's pets. First throws if no pet has that name.
        /// </summary>
        static Pet Pet(Sessao s, string nome) => s.Cliente.Pet.First(p => p.Nome == nome);

        /// <summary>
        /// Catalog entries are kept per pet type and Enquadramento. Matching both picks the variant
        /// of the named service that belongs to this pet. The Servico returned is the Api's own
        /// object, so changing it changes what the app is offered.
        /// </summary>
        static Servico Servico(Sessao s, Pet pet, string nome) => s.Dados.Catalogo.First(x => x.TipoPet == pet.TipoPet && x.Enquadramento == pet.Enquadramento && x.Servico.Nome == nome).Servico;

        /// <summary>
        /// Creates a cash order dated now for the client, then schedules the service for the pet
        /// once per date given. The returned order's PedidoAgenda holds one agenda per date, in
        /// that order.
        /// </summary>
        static PedidoCompra Comprar(Sessao s, Pet pet, string servico, params DateTime[] datas) =>
            s.Dados.Agendar(s.Dados.NovoPedido(s.Cliente, DateTime.Now, TipoPagamento.Dinheiro, null), Servico(s, pet, servico), pet, datas);

        /// <summary>
        /// Read once when the class is first used, so every test compares against the same day.
        /// </summary>
        static readonly DateTime Hoje = DateTime.Today;

        /// <summary>
        /// D gives the date as the app displays it. Dia gives the format the reschedule date prompt
        /// expects as an answer.
        /// </summary>
        static string D(DateTime d) => d.ToString("dd/MM/yyyy");

        static string Dia(DateTime d) => d.ToString("yyyy-MM-dd");

        /// <summary>Um dia de banho (segunda a sábado) a partir de hoje + n.</summary>
        static DateTime DiaDeBanho(int n)
        {
            var d = Hoje.AddDays(n);
            // Sunday moves to Monday. For example, if today plus 2 is a Sunday, the result is
            // today plus 3.
            return d.DayOfWeek == DayOfWeek.Sunday ? d.AddDays(1) : d;
        }

        /// <summary>
        /// The seed holds a Tosa finished five days ago with no rating, so logging in raises the
        /// rating popup over the menu.
        /// </summary>
        [Fact]
        public void MenuPedeAvaliacaoDoServicoFinalizadoEGuardaANota()
        {
            using var s = new Sessao("cliente@example.com");
            var tela = s.Celular.Tela();
            Assert.Contains("-- popup --", tela);
            Assert.Contains("Descrição do serviço: Tosa", tela);
            Assert.Contains("Data do serviço: " + D(Hoje.AddDays(-5)), tela);

            // "tap ☆ 4" chooses four stars, ENVIAR sends the rating, and the confirmation appears
            // as an alert.
            Assert.Contains("Avaliação enviada com sucesso.", s.Executar("tap ☆ 4", "tap ENVIAR"));
            Assert.DoesNotContain("-- popup --", s.Executar("answer OK"));
            // The rating is stored on the agenda of the Tosa purchase, found by its description.
            Assert.Equal(4, s.Dados.Agendas().Single(x => x.Compra.ServicoDescricao == "Tosa").Agenda.Avaliacao);

            // Não é pedida de novo: nem ao voltar ao menu, nem na próxima entrada
            Assert.DoesNotContain("-- popup --", s.Executar("item 2", "back"));
            // Item 9 takes the app out of the menu. Entrar then logs in through the login page,
            // passing the introduction first if it shows.
            s.Executar("item 9");
            tela = s.Entrar("cliente@example.com");
            Assert.Contains("Meus Pedidos", tela);
            Assert.DoesNotContain("-- popup --", tela);
        }

        [Fact]
        public void MeusPedidosMostraOsPedidosEVerDetalhesOsItensComSuasDatas()
        {
            using var s = new Sessao("cliente@example.com");
            // "back" first closes the rating popup, then item 2 opens the order list showing
            // seeded order 000001.
            var tela = s.Executar("back", "item 2");
            Assert.Contains("Status: Pago", tela);
            Assert.Contains("Data: " + D(Hoje.AddDays(-25)), tela);
            Assert.Contains("Número do pedido: 000001", tela);
            Assert.Contains("Valor total: R$ 230,00", tela);
            Assert.Contains("Desconto: R$ 0,00", tela);
            Assert.Contains("Parcelamento: 1x", tela);

            // The third VER DETALHES button opens the seeded order with a Banho and a Tosa, each
            // shown with its date and time.
            tela = s.Executar("tap VER DETALHES 3");
            Assert.Contains("Detalhes do Pedido", tela);
            Assert.Contains("Banho", tela);
            Assert.Contains("Data: " + D(Hoje.AddDays(-20)) + " às 10:00", tela);
            Assert.Contains("Tosa", tela);
            Assert.Contains("Data: " + D(Hoje.AddDays(-5)) + " às 14:00", tela);
            // Splitting on the marker and skipping the first piece leaves one piece per
            // occurrence. So only one item still offers AVALIAR.
            Assert.Single(tela.Split("(AVALIAR)").Skip(1));
        }

        [Fact]
        public void AvaliarNosDetalhesAbreUmPopupPorAgendamentoSemAvaliacao()
        {
            using var s = new Sessao("cliente@example.com");
            s.Executar("back");
            // A two-date package in the past is bought and both agendas are finished, which makes
            // both ratable.
            var pacote = Comprar(s, Pet(s, "Rex"), "Pacote quinzenal de banho", Hoje.AddDays(-10).AddHours(9), Hoje.AddDays(-3).AddHours(9));
            pacote.PedidoAgenda.ForEach(s.Dados.Finalizar);

            // The new order is the first in the list. Its popups start with the second item and,
            // after each send, move to the next unrated one.
            var tela = s.Executar("item 2", "tap VER DETALHES 1", "tap AVALIAR");
            Assert.Contains("Descrição do serviço: 2º item do Pacote quinzenal de banho", tela);
            tela = s.Executar("tap ☆ 5", "tap ENVIAR", "answer OK");
            Assert.Contains("Descrição do serviço: 1º item do Pacote quinzenal de banho", tela);
            Assert.DoesNotContain("-- popup --", s.Executar("tap ☆ 3", "tap ENVIAR", "answer OK"));
            // The ratings land in PedidoAgenda order. The first item got 3 from the second popup,
            // and the second item got 5.
            Assert.Equal(new int?[] { 3, 5 }, pacote.PedidoAgenda.Select(a => a.Avaliacao));
        }

        [Fact]
        public void AbrirReclamacaoRegistraEOBotaoSomeDoItem()
        {
            using var s = new Sessao("cliente@example.com");
            var tela = s.Executar("back", "item 2", "tap VER DETALHES 3");
            // A split's length minus one counts the markers, so two items start with a complaint
            // button.
            Assert.Equal(2, tela.Split("(ABRIR RECLAMAÇÃO)").Length - 1);

            // The second button belongs to the Tosa. The text goes into the textReclamacao field.
            tela = s.Executar("tap ABRIR RECLAMAÇÃO 2", "fill textReclamacao = A tosa ficou curta demais", "tap ENVIAR");
            Assert.Contains("Reclamação registrada com sucesso.", tela);
            tela = s.Executar("answer OK");
            Assert.Contains("Detalhes do Pedido", tela);
            Assert.Equal(1, tela.Split("(ABRIR RECLAMAÇÃO)").Length - 1);
            var tosa = s.Dados.Agendas().Single(x => x.Compra.ServicoDescricao == "Tosa").Compra;
            // Complaints are kept keyed by the purchase Id.
            Assert.Equal("A tosa ficou curta demais", s.Dados.Reclamacoes[tosa.Id]);
        }

        /// <summary>
        /// The seed has one bookable Banho at DiaDeBanho(7) 10:00, the only agenda offering
        /// REAGENDAR.
        /// </summary>
        [Fact]
        public void ReagendarMudaADataUmaVezSo()
        {
            using var s = new Sessao("cliente@example.com");
            var dia = DiaDeBanho(2);
            var tela = s.Executar("back", "item 3");
            Assert.Contains("Data: " + D(DiaDeBanho(7)) + " às 10:00", tela);
            Assert.Single(tela.Split("(REAGENDAR)").Skip(1));

            // Answering the date prompt lists the free times from 08:00 to 17:00.
            tela = s.Executar("tap REAGENDAR", "answer " + Dia(dia));
            Assert.Contains("Escolha um horário:", tela);
            Assert.Contains("(08:00h)", tela);
            Assert.Contains("(17:00h)", tela);
            Assert.Contains("Serviço reagendado com sucesso.", s.Executar("answer 11:00h"));
            tela = s.Executar("answer OK");
            Assert.Contains("Data: " + D(dia) + " às 11:00", tela);
            // After one reschedule the button is gone, so a date changes only once.
            Assert.DoesNotContain("(REAGENDAR)", tela);
        }

        [Fact]
        public void ReagendarParaADataDeHojeNoAnoSeguinteOfereceOsHorarios()
        {
            // Banho's Semana.Domingo is set to 1 before the phone starts. This keeps the date a
            // year ahead from being refused if it falls on a Sunday.
            using var s = new Sessao("cliente@example.com", d => d.Catalogo.First(x => x.Servico.Nome == "Banho").Servico.Semana.Domingo = 1);
            Assert.Contains("(08:00h)", s.Executar("back", "item 3", "tap REAGENDAR", "answer " + Dia(Hoje.AddYears(1))));
        }

        [Fact]
        public void MinhaAgendaListaOsDiasEOsServicosDeCadaDia()
        {
            using var s = new Sessao("cliente@example.com");
            // Item 6 lists the days with bookings. The seeded day today comes first, then the
            // Banho day.
            var tela = s.Executar("back", "item 6");
            Assert.Contains("1. Data: " + D(Hoje), tela);
            Assert.Contains("2. Data: " + D(DiaDeBanho(7)), tela);

            // Item 2 opens the second day, showing each service with its time and pet.
            tela = s.Executar("item 2");
            Assert.Contains(D(DiaDeBanho(7)), tela);
            Assert.Contains("Banho às 10:00", tela);
            Assert.Contains("Pet: Mimi", tela);
        }

        [Fact]
        public void FaleConoscoEnviaASolicitacao()
        {
            using var s = new Sessao("cliente@example.com");
            // The message goes into textSolicitacao and the type picker is set to Elogio before
            // sending.
            s.Executar("back", "item 8", "fill textSolicitacao = Adorei o banho", "pick Tipo de solicitação = Elogio");
            Assert.Contains("Solicitação enviada com sucesso.", s.Executar("tap ENVIAR"));
            Assert.Contains("Meus Pedidos", s.Executar("answer OK"));
            var enviada = Assert.Single(s.Dados.Solicitacoes);
            // The stored request belongs to user 1 and keeps the picked label in Nome.
            Assert.Equal((0, "Elogio", "Adorei o banho", 1), (enviada.Tipo, enviada.Nome, enviada.Descricao, enviada.UsuarioId));
        }

        [Fact]
        public void SemPedidosAsListasMostramOQuadroVazio()
        {
            // This user has no orders, so no rating popup shows and item 2 opens directly.
            using var s = new Sessao("novo@example.com");
            Assert.Contains("Não há pedidos realizados.", s.Executar("item 2"));
            Assert.Contains("Não há pedidos em aberto.", s.Executar("back", "item 3"));
            Assert.Contains("Não há pedidos realizados.", s.Executar("back", "item 6"));
        }

        [Fact]
        public void EnviosIncompletosDaoSeusAlertasENadaChegaAApi()
        {
            using var s = new Sessao("cliente@example.com");
            // Avaliação sem estrelas: a Api recusa e o popup fica
            var tela = s.Executar("tap ENVIAR");
            Assert.Contains("Não foi possível enviar a avaliação.", tela);
            Assert.Contains("-- popup --", s.Executar("answer OK"));

            // An empty complaint raises an alert, and after OK the complaint form stays open.
            Assert.Contains("Nenhuma reclamação informada.", s.Executar("back", "item 2", "tap VER DETALHES 3", "tap ABRIR RECLAMAÇÃO 2", "tap ENVIAR"));
            Assert.Contains("Abrir Reclamação", s.Executar("answer OK"));

            // Three backs return from the complaint form to the menu. The contact form then
            // rejects an empty text, and after that a missing type.
            Assert.Contains("Nenhuma solicitação informada.", s.Executar("back", "back", "back", "item 8", "tap ENVIAR"));
            Assert.Contains("Informe o tipo de solicitação.", s.Executar("answer OK", "fill textSolicitacao = Uma dúvida", "tap ENVIAR"));
            Assert.Contains("Fale Conosco", s.Executar("answer OK"));

            // None of the refused sends reached the Api's data.
            Assert.Empty(s.Dados.Reclamacoes);
            Assert.Empty(s.Dados.Solicitacoes);
            Assert.Null(s.Dados.Agendas().Single(x => x.Compra.ServicoDescricao == "Tosa").Agenda.Avaliacao);
        }

        [Fact]
        public void ReagendarRecusaDiaPassadoFechadoSemCoberturaEMenosDe24h()
        {
            using var s = new Sessao("cliente@example.com");
            s.Executar("back", "item 3");
            // A past date gets the no-more-times message rather than the closed-day one.
            Assert.Contains("Não há mais horários disponíveis para este dia.", s.Executar("tap REAGENDAR", "answer " + Dia(Hoje.AddDays(-1))));
            // Next Sunday: on a Wednesday (3) this adds 4. On a Sunday (0) it adds 7, the Sunday a
            // week later.
            var domingo = Hoje.AddDays(7 - (int)Hoje.DayOfWeek);
            Assert.Contains("Este dia não está disponível.", s.Executar("answer OK", "tap REAGENDAR", "answer " + Dia(domingo)));

            // Another CEP makes an otherwise open weekday unavailable. The seed CEP is put back
            // afterwards so later checks aren't refused.
            s.Cliente.Cep = "01310-100";
            Assert.Contains("Este dia não está disponível.", s.Executar("answer OK", "tap REAGENDAR", "answer " + Dia(DiaDeBanho(2))));
            s.Cliente.Cep = "20040-020";

            // Amanhã às 08:00 fica a menos de 24 h depois das 08:00 de hoje
            var amanha = Hoje.AddDays(1);
            // Opens Sundays for Mimi's Banho so that tomorrow is not refused just for being a
            // Sunday.
            Servico(s, Pet(s, "Mimi"), "Banho").Semana.Domingo = 1;
            var tela = s.Executar("answer OK", "tap REAGENDAR", "answer " + Dia(amanha), "answer 08:00h");
            // The expected message is chosen at run time. At 07:30 tomorrow's 08:00 is 24.5 h away
            // and the reschedule succeeds. At 09:00 it is 23 h away and it is refused.
            Assert.Contains(amanha.AddHours(8) - DateTime.Now < TimeSpan.FromHours(24)
                ? "Só é possível agendar serviços com no mínimo 24h de antecedência." : "Serviço reagendado com sucesso.", tela);
        }

        [Fact]
        public void ReagendarParaHorarioTomadoOuJaReagendadoDaSuasMensagens()
        {
            using var s = new Sessao("cliente@example.com");
            var dia = DiaDeBanho(2);
            // The seeded Banho is the only agenda allowed to reschedule. The reference is kept to
            // check its date afterwards.
            var agenda = s.Dados.Agendas().Single(x => x.Agenda.PermitidoReagendar).Agenda;

            // Outro pedido toma o horário enquanto a lista está aberta
            s.Executar("back", "item 3", "tap REAGENDAR", "answer " + Dia(dia));
            // Buying Banho at 11:00 that day takes the slot the open list still offers.
            Comprar(s, Pet(s, "Mimi"), "Banho", dia.AddHours(11));
            Assert.Contains("Este horário não está mais disponível.", s.Executar("answer 11:00h"));

            // O agendamento é reagendado por outro meio enquanto a lista está aberta
            s.Executar("answer OK", "tap REAGENDAR", "answer " + Dia(dia));
            // Marks the agenda as already rescheduled directly in the Api's object.
            agenda.Reagendado = 1;
            Assert.Contains("Erro ao reagendar o serviço. Por favor, tente novamente.", s.Executar("answer 12:00h"));
            // Neither refusal changed the original date.
            Assert.Equal(DiaDeBanho(7).AddHours(10), agenda.DataInicial);
        }

        [Fact]
        public void ServicoDoDiaTodoApareceSemHorarioEReagendaParaAs8h()
        {
            using var s = new Sessao("cliente@example.com");
            var rex = Pet(s, "Rex");
            var dia = Hoje.AddDays(3);
            var novo = Hoje.AddDays(4);
            // Day care is bought at 08:00 three days ahead. PedidoAgenda[0] is its only agenda.
            var agenda = Comprar(s, rex, "Day care", dia.AddHours(8)).PedidoAgenda[0];

            var tela = s.Executar("back", "item 2", "tap VER DETALHES 1");
            Assert.Contains("Data: " + D(dia), tela);
            // All-day services show only the date, with no time.
            Assert.DoesNotContain(" às ", tela);

            tela = s.Executar("back", "back", "item 3");
            Assert.Contains("Data: " + D(dia), tela);
            Assert.DoesNotContain(D(dia) + " às", tela);
            // The second REAGENDAR button belongs to the Day care. Choosing a date reschedules at
            // once, with no time list, and sets 08:00 to 18:00.
            Assert.Contains("Serviço reagendado com sucesso.", s.Executar("tap REAGENDAR 2", "answer " + Dia(novo)));
            Assert.Equal(novo.AddHours(8), agenda.DataInicial);
            Assert.Equal(novo.AddHours(18), agenda.DataFinal);

            tela = s.Executar("answer OK", "back", "item 6", "item 2");
            Assert.Contains(D(novo), tela);
            Assert.Contains("Day care", tela);
            Assert.Contains("Pet: Rex", tela);
            Assert.DoesNotContain(" às ", tela);
        }
    }
}
