/*
 * Drives the app through a Sessao using text commands such as item, answer, tap, fill, pick, hold
 * and back. Each test asserts on the returned screen text and on the Dados held by the test Api.
 * Nova, Reservar, Dia and DoisBanhos build the usual command sequences, and each test reshapes the
 * Dados through the preparar callback or by writing to it directly during the run. The tests
 * cover, in order: browsing services, scheduling rules, cart totals with installments and coupons,
 * payment, and card registration.
 */
using System;
using System.Linq;
using Api;
using QuabeRio.Models;
using Xunit;

namespace Tests
{
    /// <summary>Serviços, agendamento, carrinho, pagamento e cartões: o aplicativo real contra uma Api própria do teste.</summary>
    public class CompraTests
    {
        /// <summary>Uma sessão nova em que o celular entra pelo Login como <paramref name="email"/>.</summary>
        static Sessao Nova(Action<Dados> preparar = null, string email = "cliente@example.com")
        {
            // preparar is handed to the Sessao so a test can reshape the Dados, for example by
            // removing a pet, adding one, or clearing cards and tokens.
            var s = new Sessao(preparar: preparar);
            // O popup de avaliação dos serviços finalizados fica para os testes de pedidos
            if (s.Entrar(email).Contains("-- popup --")) s.Executar("back");
            return s;
        }

        /// <summary>Na lista de serviços: abre o serviço da linha, marca a data na hora e põe no carrinho.</summary>
        static string Reservar(Sessao s, int linha, DateTime dia, string hora) =>
            s.Executar($"item {linha}", "item 1", "answer " + D(dia), "answer " + hora, "tap ADICIONAR");

        /// <summary>
        /// Produces the yyyy-MM-dd form that the date prompts accept through answer commands.
        /// </summary>
        static string D(DateTime d) => d.ToString("yyyy-MM-dd");

        /// <summary>O primeiro dia de segunda a sábado (os dias do banho) a partir de hoje + <paramref name="dias"/>.</summary>
        static DateTime Dia(int dias)
        {
            var d = DateTime.Today.AddDays(dias);
            // Only Sunday is moved, to the following Monday; every other weekday comes back
            // unchanged. For example, when today + 2 is a Sunday, Dia(2) returns today + 3.
            return d.DayOfWeek == DayOfWeek.Sunday ? d.AddDays(1) : d;
        }

        /// <summary>Do menu: banho do Rex (R$ 100,00) às 09:00 e, por CONTINUAR COMPRANDO, o da Mimi (R$ 80,00) às 14:00 no carrinho.</summary>
        static string DoisBanhos(Sessao s)
        {
            // From the menu this opens the pet list, picks Rex and then his first category.
            s.Executar("item 1", "item 1", "item 1");
            Reservar(s, 1, Dia(2), "09:00h");
            // CONTINUAR COMPRANDO returns to the pet list, where item 2 picks Mimi and item 1
            // opens her first category.
            s.Executar("tap CONTINUAR COMPRANDO", "item 2", "item 1");
            // Both baths use the same day Dia(2) but different hours, so the second slot is still
            // free. The cart then totals 100 + 80 = 180, which the coupon tests build on.
            return Reservar(s, 1, Dia(2), "14:00h");
        }

        /// <summary>
        /// Returns the Servico of the first catalog entry matching the pet type, Enquadramento 3
        /// and the name; First throws if nothing matches. Tests assign Semana on the result to
        /// change the days the app offers.
        /// </summary>
        static Servico Servico(Dados d, int tipoPet, string nome) => d.Catalogo.First(x => x.TipoPet == tipoPet && x.Enquadramento == 3 && x.Servico.Nome == nome).Servico;

        [Fact]
        public void ServicosComDoisPetsMostraOsPetsEOEscolhidoAbreSuasCategorias()
        {
            // The default client owns two pets, so the first item 1 shows the pet list instead of
            // going straight to categories.
            using var s = Nova();
            var tela = s.Executar("item 1");
            Assert.Contains("Nome: Rex - Raça: Labrador", tela);
            Assert.Contains("Nome: Mimi - Raça: Persa", tela);

            tela = s.Executar("item 1");
            Assert.Contains("== Serviços ==", tela);
            Assert.Contains("Banho e pacotes de banho", tela);
            Assert.Contains("O dia todo com a gente", tela);
            Assert.Contains("Banho para cães de porte grande R$ 100,00", s.Executar("item 1"));
        }

        [Fact]
        public void ServicosComUmPetVaiDiretoAsCategoriasESemPetPedeOCadastroSobreALista()
        {
            // Removing the second pet leaves only Rex, so the same item 1 skips the pet list and
            // lands on the categories.
            using (var s = Nova(d => d.Usuarios[0].Pet.RemoveAt(1)))
            {
                var tela = s.Executar("item 1");
                Assert.Contains("== Serviços ==", tela);
                Assert.Contains("Banho e pacotes de banho", tela);
                Assert.DoesNotContain("Mimi", tela);
            }

            // This user has no pet, so opening services first asks for a pet registration.
            using (var s = Nova(email: "novo@example.com"))
            {
                Assert.Contains("Antes de continuar, fala pra gente sobre seu(s) filhote(s)?", s.Executar("item 1"));
                Assert.Contains("== Menu ==", s.Executar("answer NÃO"));
                // SIM leads to the pet form, and backing out of it shows the still-empty pet list.
                Assert.Contains("== Cadastrar PET ==", s.Executar("item 1", "answer SIM"));
                Assert.Contains("Não há Pets cadastrados.", s.Executar("back"));
            }
        }

        [Fact]
        public void CategoriasAbremOsServicosEOServicoAbreOAgendamento()
        {
            using var s = Nova();
            // On the pet list item 2 picks Mimi, whose categories are shown next.
            var tela = s.Executar("item 1", "item 2");
            Assert.Contains("Banho e pacotes de banho", tela);
            tela = s.Executar("item 2");
            Assert.Contains("== Tosa ==", tela);
            Assert.Contains("Tosa para gatos de porte médio", tela);

            // Mimi's Tosa service runs Tuesday to Saturday, unlike Rex's Banho.
            tela = s.Executar("item 1");
            Assert.Contains("== Agendar serviço ==", tela);
            Assert.Contains("Dias de atendimento: Terça-Feira a Sábado;", tela);
            Assert.Contains("Clique para selecionar a data 1", tela);
        }

        [Fact]
        public void CategoriasVaziasComErroEServicoSemCompraPermitidaOuCadastroIncompleto()
        {
            // Adds a third pet of type Outro, so item 3 on the pet list selects it.
            using var s = Nova(d => d.NovoPet(d.Usuarios[0], new Pet { TipoPet = QuabeRio.Utils.TipoPet.Outro, Nome = "Tico", RacaNome = "Coelho", Enquadramento = 1 }));
            // Não há serviços para a espécie "Outro"
            Assert.Contains("Nenhum serviço disponível.", s.Executar("item 1", "item 3"));

            // A Api recusa o pedido das categorias (o token deixou de valer)
            s.Executar("back", "item 1");
            // Clearing every token makes the Api refuse the next category request made by the
            // already logged-in app.
            s.Dados.Tokens.Clear();
            var tela = s.Executar("item 1");
            Assert.Contains("Ops! Tente novamente.", tela);
            Assert.DoesNotContain("Banho e pacotes", tela);
        }

        [Fact]
        public void ServicoSemCompraPermitidaDizQueOCepNaoTemAtendimentoECadastroIncompletoPedeParaCompletar()
        {
            // With CompraPermitida at 0, opening a service shows the CEP warning, and answer OK
            // leaves the user on the service page.
            using (var s = Nova(d => d.Usuarios[0].CompraPermitida = 0))
            {
                var tela = s.Executar("item 1", "item 1", "item 1", "item 1");
                Assert.Contains("Ooops! Em seu CEP ainda não tem atendimento.", tela);
                Assert.Contains("== Banho ==", s.Executar("answer OK"));
            }

            // With CadastroConcluido at 0 the app asks to complete the registration first. SIM
            // must lead somewhere other than scheduling.
            using (var s = Nova(d => d.Usuarios[0].CadastroConcluido = 0))
            {
                Assert.Contains("Quase lá! Vamos completar o que falta?", s.Executar("item 1", "item 1", "item 1", "item 1"));
                Assert.DoesNotContain("Agendar serviço", s.Executar("answer SIM"));
            }
        }

        [Fact]
        public void AgendarMostraOsHorariosLivresDaApiEPoeOPedidoNoCarrinho()
        {
            using var s = Nova();
            // No dia do banho já marcado da Mimi (às 10:00) esse horário não é oferecido
            var dia = Dia(7);
            var tela = s.Executar("item 1", "item 1", "item 1", "item 1");
            Assert.Contains("Dias de atendimento: Segunda-Feira a Sábado;", tela);
            Assert.Contains("Selecione a data desejada:", tela);

            tela = s.Executar("item 1", "answer " + D(dia));
            Assert.Contains("Escolha um horário:", tela);
            // Only the free hours are listed, taken from what the Api reports for that day.
            Assert.Contains("(09:00h) (11:00h)", tela);

            tela = s.Executar("answer 11:00h");
            // The summary shows the date as dd/MM/yyyy followed by the chosen hour.
            Assert.Contains($"Data: {dia:dd/MM/yyyy} às 11:00h", tela);

            tela = s.Executar("tap ADICIONAR");
            Assert.Contains("== Carrinho de compras ==", tela);
            Assert.Contains("Banho", tela);
            Assert.Contains("VALOR A PAGAR:", tela);
            Assert.Contains("R$ 100,00", tela);
        }

        [Fact]
        public void AgendarJuntaOsDiasERecusaDataPassadaDiaFechadoRegiaoSemAtendimentoEMenosDe24h()
        {
            // Two days ahead becomes the one weekday the bath service closes, through the
            // reflection step below.
            var fechado = DateTime.Today.AddDays(2);
            using var s = Nova(d =>
            {
                // Tosa for dogs runs Monday, Tuesday, Wednesday and Friday. The header must join
                // the consecutive days into one range and list Friday separately after a
                // semicolon.
                Servico(d, QuabeRio.Utils.TipoPet.Cao, "Tosa").Semana = new Semana { Segunda = 1, Terca = 1, Quarta = 1, Sexta = 1, Periodo = 2 };
                var banho = Servico(d, QuabeRio.Utils.TipoPet.Cao, "Banho");
                // Banho opens on all seven days, so the only closed day is the one switched off
                // next.
                banho.Semana = new Semana { Segunda = 1, Terca = 1, Quarta = 1, Quinta = 1, Sexta = 1, Sabado = 1, Domingo = 1, Periodo = 1 };
                // The name array follows DayOfWeek order, with Sunday at 0, so indexing it with
                // the day number picks the matching property. For example, a Wednesday gives 3,
                // which names Quarta, and that property is set to 0.
                typeof(Semana).GetProperty(new[] { "Domingo", "Segunda", "Terca", "Quarta", "Quinta", "Sexta", "Sabado" }[(int)fechado.DayOfWeek]).SetValue(banho.Semana, 0);
            });
            Assert.Contains("Dias de atendimento: Segunda-Feira a Quarta-Feira; Sexta-Feira;", s.Executar("item 1", "item 1", "item 2", "item 1"));

            // Two backs return to the categories, and item 1 twice reopens the Banho service.
            s.Executar("back", "back", "item 1", "item 1");
            // Yesterday is answered with the no-more-hours message rather than a date-in-the-past
            // message.
            Assert.Contains("Não há mais horários disponíveis para este dia.", s.Executar("item 1", "answer " + D(DateTime.Today.AddDays(-1))));
            Assert.Contains("Este dia não está disponível.", s.Executar("answer OK", "item 1", "answer " + D(fechado)));

            // Antes das 08:00 nenhum horário de amanhã fica a menos de 24 h
            if (DateTime.Now.Hour >= 8)
            {
                // The hour is capped at 17 and padded to two digits. At 10:xx this answers 10:00h
                // for tomorrow, which is less than 24 h away; at 20:xx it answers 17:00h.
                var tela = s.Executar("answer OK", "item 1", "answer " + D(DateTime.Today.AddDays(1)), $"answer {Math.Min(DateTime.Now.Hour, 17):00}:00h");
                Assert.Contains("Só é possível agendar serviços com no mínimo 24h de antecedência.", tela);
            }

            // Changing the logged client's CEP makes the region check fail for an otherwise open
            // day three days ahead.
            s.Cliente.Cep = "01310-100";
            var fim = s.Executar("answer OK", "item 1", "answer " + D(DateTime.Today.AddDays(3)));
            Assert.Contains("Este serviço não está disponível na sua região.", fim);
            // Dismissing the region alert returns to the empty scheduling form.
            Assert.Contains("Clique para selecionar a data 1", s.Executar("answer OK"));
        }

        [Fact]
        public void AgendarDiariaSemHorarioEPacotesDentroDeSuasJanelas()
        {
            using var s = Nova();
            // Category 3 holds the day care service, which is offered every day and takes no hour.
            var tela = s.Executar("item 1", "item 1", "item 3", "item 1");
            Assert.Contains("Dias de atendimento: Todos", tela);
            tela = s.Executar("item 1", "answer " + D(Dia(2)));
            Assert.Contains($"Data: {Dia(2):dd/MM/yyyy}", tela);
            Assert.DoesNotContain("Escolha um horário:", tela);
            Assert.DoesNotContain(" às ", tela);
            Assert.DoesNotContain("Verificando data...", tela);

            // d1 anchors the package dates, and offsets from it go back through Dia, so a Sunday
            // is pushed to the following Monday.
            var d1 = Dia(2);
            // Back on the Banho list, item 3 is the monthly package, which asks for four dates.
            tela = s.Executar("back", "back", "item 1", "item 3");
            Assert.Contains("Selecione 04 datas desejadas:", tela);
            // Adding with no dates filled in is refused before any window check runs.
            Assert.Contains("Por favor, preencha as datas dos serviços.", s.Executar("tap ADICIONAR"));
            s.Executar("answer OK");
            for (var i = 1; i <= 4; i++)
                s.Executar($"item {i}", "answer " + D(i == 4 ? Dia((d1 - DateTime.Today).Days + 41) : Dia((d1 - DateTime.Today).Days + i - 1)), "answer 09:00h");
            Assert.Contains("Para o pacote mensal os serviços devem ser agendados dentro de um período de 40 dias.", s.Executar("tap ADICIONAR"));

            // item 2 is the fortnightly package; its first slot takes d1.
            s.Executar("answer OK", "back", "item 2", "item 1", "answer " + D(d1), "answer 09:00h");
            // A second slot at d1 + 21 exceeds the 20-day window.
            tela = s.Executar("item 2", "answer " + D(Dia((d1 - DateTime.Today).Days + 21)), "answer 09:00h", "tap ADICIONAR");
            Assert.Contains("Para o pacote quinzenal os serviços devem ser agendados dentro de um período de 20 dias.", tela);
            // Replacing slot 2 with d1 + 14 falls inside the window, so the package reaches the
            // cart.
            tela = s.Executar("answer OK", "item 2", "answer " + D(Dia((d1 - DateTime.Today).Days + 14)), "answer 09:00h", "tap ADICIONAR");
            Assert.Contains("== Carrinho de compras ==", tela);
            Assert.Contains("Pacote quinzenal de banho", tela);
        }

        [Fact]
        public void PacoteRecusaDatasForaDaJanelaEmQualquerOrdem()
        {
            using var s = Nova();
            var d1 = Dia(2);
            DateTime Depois(int n) => Dia((d1 - DateTime.Today).Days + n);
            s.Executar("item 1", "item 1", "item 1", "item 2");
            // The later date goes into slot 1 and the earlier into slot 2, so the 21-day span must
            // be caught whatever order the slots are in.
            foreach (var (slot, dia) in new[] { (1, Depois(21)), (2, d1) })
                s.Executar($"item {slot}", "answer " + D(dia), "answer 09:00h");
            Assert.Contains("dentro de um período de 20 dias.", s.Executar("tap ADICIONAR"));

            s.Executar("answer OK", "back", "item 3");
            // The out-of-window date sits in a middle slot, between dates that are inside the
            // window.
            foreach (var (slot, dia) in new[] { (1, d1), (2, Depois(41)), (3, Depois(1)), (4, Depois(2)) })
                s.Executar($"item {slot}", "answer " + D(dia), "answer 09:00h");
            Assert.Contains("dentro de um período de 40 dias.", s.Executar("tap ADICIONAR"));
        }

        [Fact]
        public void AMesmaDataNoAnoSeguinteNaoEHojeNemTemOsHorariosDoCarrinho()
        {
            // Opening Sunday keeps the next-year dates bookable whichever weekday they fall on.
            using var s = Nova(d => Servico(d, QuabeRio.Utils.TipoPet.Cao, "Banho").Semana.Domingo = 1);
            s.Executar("item 1", "item 1", "item 1");
            Reservar(s, 1, Dia(2), "09:00h");
            // The cart's 09:00 booking is on this year's date, so the same calendar day one year
            // later must still offer 09:00.
            var tela = s.Executar("tap CONTINUAR COMPRANDO", "item 2", "item 1", "item 1", "item 1", "answer " + D(Dia(2).AddYears(1)));
            Assert.Contains("(09:00h)", tela);
            // Today's date one year ahead must offer 08:00, so it is not filtered as if it were
            // today.
            Assert.Contains("(08:00h)", s.Executar("answer 09:00h", "item 1", "answer " + D(DateTime.Today.AddYears(1))));
        }

        [Fact]
        public void CarrinhoConcluiPedidoEmDinheiroEsvaziaOCarrinhoEVoltaAoMenu()
        {
            using var s = Nova();
            var pedidos = s.Dados.Pedidos.Count;
            s.Executar("item 1", "item 1", "item 1");
            var tela = Reservar(s, 1, Dia(2), "09:00h");
            // A client with a registered card starts the cart with card payment and that card
            // selected.
            Assert.Contains("<Escolha o cartão>: Cartão pessoal", tela);

            // Switching to Dinheiro hides both the card and the installment pickers.
            tela = s.Executar("pick Forma de pagamento = Dinheiro");
            Assert.DoesNotContain("<Escolha o cartão>", tela);
            Assert.DoesNotContain("<Parcelas>", tela);

            Assert.Contains("Deseja finalizar a compra e realizar o pagamento?", s.Executar("tap CONCLUIR PEDIDO"));
            Assert.Contains("Pedido agendado com sucesso. Realize o pagamento ao colaborador", s.Executar("answer SIM"));
            Assert.Contains("== Menu ==", s.Executar("answer OK"));
            Assert.Equal(pedidos + 1, s.Dados.Pedidos.Count);
            // The stored start is the booked day plus 9 hours, matching the 09:00h slot.
            Assert.Equal(Dia(2).AddHours(9), s.Dados.Pedidos.Last().PedidoCompra.Single().PedidoAgenda.Single().DataInicial);
            Assert.DoesNotContain("(REMOVER)", s.Executar("tap Meu carrinho"));
        }

        [Fact]
        public void CarrinhoParcelasPeloValorCuponsERemocaoSemValorNegativo()
        {
            using var s = Nova();
            // The day care booking costs R$ 160,00 and needs no hour, so ADICIONAR follows the
            // date directly.
            var tela = s.Executar("item 1", "item 1", "item 3", "item 1", "item 1", "answer " + D(Dia(2)), "tap ADICIONAR");
            // The installments are 160 / 1, 160 / 2, and 160 / 3 = 53.333…, which is shown as
            // 53,33.
            Assert.Contains("opções: 1x de R$ 160,00 | 2x de R$ 80,00 | 3x de R$ 53,33", tela);

            Assert.Contains("Informe o código do cupom.", s.Executar("tap VALIDAR CUPOM"));
            // Each pass starts with answer OK to close the previous alert; the first pass closes
            // the empty-code prompt.
            foreach (var (codigo, mensagem) in new[] { ("NENHUM", "Este cupom não existe."), ("INVALIDO", "Cupom inválido."), ("VENCIDO", "Cupom vencido."), ("ESGOTADO", "Cupom esgotado."), ("EXCLUSIVO", "Cupom exclusivo.") })
                Assert.Contains(mensagem, s.Executar("answer OK", "fill cupom = " + codigo, "tap VALIDAR CUPOM"));

            // 10% of 160 gives a discount of 16 and a total of 144. The installment options shrink
            // with the value: 3x disappears while 1x and 2x remain.
            tela = s.Executar("answer OK", "fill cupom = DESC10", "tap VALIDAR CUPOM");
            Assert.Contains("R$ 16,00", tela);
            Assert.Contains("opções: 1x de R$ 144,00 | 2x de R$ 72,00", tela);
            Assert.DoesNotContain("3x", tela);

            // A fixed R$ 20 coupon replaces the percentage one: 160 − 20 = 140.
            tela = s.Executar("fill cupom = MENOS20", "tap VALIDAR CUPOM");
            Assert.Contains("R$ 20,00", tela);
            Assert.Contains("R$ 140,00", tela);

            Assert.Contains("Excluir item?", s.Executar("tap REMOVER"));
            tela = s.Executar("answer SIM");
            Assert.DoesNotContain("Day care", tela);
            // With the only item removed, the fixed R$ 20 discount must not push the total below
            // R$ 0,00.
            Assert.Contains("opções: 1x de R$ 0,00", tela);
            Assert.DoesNotContain("R$ -", tela);
            Assert.Contains("Nenhum item foi adicionado ao carrinho.", s.Executar("tap CONCLUIR PEDIDO"));
        }

        [Fact]
        public void CupomRecusadoDepoisDeUmAceitoDeixaOAceitoNoPedido()
        {
            using var s = Nova();
            DoisBanhos(s);
            // The lower-case code is accepted: 10% of 180 = 18.
            Assert.Contains("R$ 18,00", s.Executar("fill cupom = desc10", "tap VALIDAR CUPOM"));
            Assert.Contains("Cupom esgotado.", s.Executar("fill cupom = ESGOTADO", "tap VALIDAR CUPOM"));
            s.Executar("answer OK", "pick Forma de pagamento = Dinheiro", "tap CONCLUIR PEDIDO", "answer SIM", "answer OK");
            // The order keeps the earlier accepted coupon, stored in upper case, together with its
            // discount.
            Assert.Equal(("DESC10", 18m), (s.Dados.Pedidos.Last().CodigoCupom, s.Dados.Pedidos.Last().Desconto));
        }

        [Fact]
        public void DescontoPercentualSegueOTotalQuandoUmItemSai()
        {
            using var s = Nova();
            DoisBanhos(s);
            // Removing the second item leaves 100, and the 10% discount is recomputed to 10,
            // giving a single payment of 90.
            var tela = s.Executar("fill cupom = DESC10", "tap VALIDAR CUPOM", "tap REMOVER 2", "answer SIM");
            Assert.Contains("R$ 10,00", tela);
            Assert.Contains("opções: 1x de R$ 90,00", tela);
        }

        [Fact]
        public void ConcluirComCartaoRespondeSemTelefoneNegadoEPago()
        {
            using var s = Nova();
            s.Executar("item 1", "item 1", "item 1");
            Reservar(s, 1, Dia(2), "09:00h");
            var pedidos = s.Dados.Pedidos.Count;

            var telefone = s.Cliente.Telefone;
            // With no phone the card payment stops before charging, asking for the phone.
            s.Cliente.Telefone = null;
            Assert.Contains("Você cadastrou seu telefone? Precisamos dele para realizar o pagamento", s.Executar("pick Parcelas = 2x", "tap CONCLUIR PEDIDO", "answer SIM"));

            s.Cliente.Telefone = telefone;
            // With Servidor.CobrancaAprova at its default of false the charge is declined. The
            // cart keeps its item and no order is created.
            Assert.Contains("Pagamento negado. Por favor, tente novamente.", s.Executar("answer OK", "tap CONCLUIR PEDIDO", "answer SIM"));
            Assert.Contains("(REMOVER)", s.Executar("answer OK"));
            Assert.Equal(pedidos, s.Dados.Pedidos.Count);

            // CobrancaAprova is static and shared by all tests, so finally puts it back to
            // declining even when the assertion fails.
            Servidor.CobrancaAprova = true;
            try
            {
                Assert.Contains("Pagamento realizado com sucesso.", s.Executar("pick Parcelas = 2x", "tap CONCLUIR PEDIDO", "answer SIM"));
            }
            finally { Servidor.CobrancaAprova = false; }
            Assert.Contains("== Menu ==", s.Executar("answer OK"));
            // The order records the 2 installments picked before concluding.
            Assert.Equal(2, s.Dados.Pedidos.Last().NumeroParcelas);
        }

        [Fact]
        public void CarrinhoSemCartaoOfereceCadastrarUmEContinuarComprandoVoltaAosPets()
        {
            // Without cards the cart defaults to Dinheiro.
            using var s = Nova(d => d.Cartoes.Clear());
            s.Executar("item 1", "item 1", "item 1");
            var tela = Reservar(s, 1, Dia(2), "09:00h");
            Assert.Contains("<Forma de pagamento>: Dinheiro", tela);

            // CONTINUAR COMPRANDO goes back to the pet list.
            Assert.Contains("Nome: Mimi", s.Executar("tap CONTINUAR COMPRANDO"));
            s.Executar("back");
            tela = s.Executar("pick Forma de pagamento = Cartão", "tap CONCLUIR PEDIDO");
            Assert.Contains("Você não possui nenhum cartão cadastrado. Deseja cadastrar um cartão", tela);
            Assert.Contains("== Cadastrar Cartão ==", s.Executar("answer SIM"));
        }

        [Fact]
        public void MeusCartoesAdicionaMostraEDeletaUmCartao()
        {
            using var s = Nova();
            // Menu item 7 opens the card list.
            Assert.Contains("Identificação: Cartão pessoal - Bandeira: Visa", s.Executar("item 7"));

            var tela = s.Executar("tap Adicionar cartão", "fill Número do cartão = 5555666677778884", "fill Data de validade = 1230", "fill CVV = 321",
                "fill Nome como escrito = MARIA CLIENTE", "fill Identificação = Cartão da loja", "fill CPF = 52998224725", "tap SALVAR");
            Assert.Contains("== Cartões ==", tela);
            // The new card is numbered 2 in the list, and the expected brand is Mastercard.
            Assert.Contains("2. Identificação: Cartão da loja - Bandeira: Mastercard", tela);

            // hold performs a long press on list item 2 and chooses Deletar.
            Assert.Contains("Deseja deletar este cartão?", s.Executar("hold 2 Deletar"));
            tela = s.Executar("answer SIM");
            Assert.DoesNotContain("Cartão da loja", tela);
            // Only the card from the default data remains.
            Assert.Single(s.Dados.Cartoes);
        }

        [Fact]
        public void CadastrarCartaoCobraCamposValidadeECpfEListaVaziaMostraOAviso()
        {
            using var s = Nova(d => d.Cartoes.Clear());
            Assert.Contains("Não há cartões cadastrados.", s.Executar("item 7"));

            var tela = s.Executar("tap Adicionar cartão", "tap SALVAR");
            // Split gives one more piece than there are separators, so the piece count minus 1
            // counts the messages.
            Assert.Equal(5, tela.Split("Este campo é obrigatório").Length - 1);
            Assert.Contains("CPF inválido", tela);

            // Validade vencida: o cartão não sai da página nem chega à Api
            var vencida = DateTime.Today.AddMonths(-1);
            // The MMyy format turns last month into the expiry field's four digits.
            tela = s.Executar("fill Número do cartão = 4111111111111111", $"fill Data de validade = {vencida:MMyy}", "fill CVV = 123",
                "fill Nome como escrito = MARIA CLIENTE", "fill Identificação = Visa", "fill CPF = 52998224725", "tap SALVAR");
            Assert.Contains("== Cadastrar Cartão ==", tela);

            // With a valid expiry two years ahead, changing only the last CPF digit makes the CPF
            // fail its check.
            tela = s.Executar($"fill Data de validade = {DateTime.Today.AddYears(2):MMyy}", "fill CPF = 52998224726", "tap SALVAR");
            Assert.Contains("== Cadastrar Cartão ==", tela);
            Assert.Contains("CPF inválido", tela);
            Assert.Empty(s.Dados.Cartoes);

            // Restoring the accepted CPF saves the card, and the list appears with it.
            Assert.Contains("Identificação: Visa - Bandeira: Visa", s.Executar("fill CPF = 52998224725", "tap SALVAR"));
        }
    }
}
