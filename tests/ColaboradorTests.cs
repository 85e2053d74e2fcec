/*
 * Drives the partner side of the app end to end through a Sessao: each test signs in, issues text
 * commands such as tap, item, fill, answer and back, and checks the screen text each command
 * returns. Some tests shape the data before start through the preparar callback or change s.Dados
 * mid-test. After Parar the API calls fail, as the error alerts show, and Reiniciar checks what a
 * fresh start opens on. Most tests begin from Menu, which gets past the partnership term to the
 * partner menu.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>O lado do parceiro: termo, agenda, atendimento com checklist, avaliações, recebíveis, senha e saída.</summary>
    public class ColaboradorTests
    {
        /// <summary>Entra como parceiro e aceita o termo.</summary>
        static string Menu(Sessao s)
        {
            s.Entrar("parceiro@example.com");
            // Eu concordo must be ticked before CONTINUAR; without it CONTINUAR only raises an
            // alert, as the first test shows. The returned screen is the partner menu.
            return s.Executar("tap Eu concordo", "tap CONTINUAR");
        }

        /// <summary>
        /// Regex.Escape makes the parentheses in "(VER DETALHES)" and the brackets in "[x]" count
        /// literally; a screen with two detail buttons gives 2.
        /// </summary>
        static int Vezes(string tela, string texto) => Regex.Matches(tela, Regex.Escape(texto)).Count;

        [Fact]
        public void TermoAceitoAbreOMenuEOProximoInicioVaiDiretoAoMenu()
        {
            using var s = new Sessao();
            var tela = s.Entrar("parceiro@example.com");
            Assert.Contains("== Termo de Parceria ==", tela);
            // CONTINUAR before ticking the box shows an alert, and answer OK dismisses it back to
            // the term.
            Assert.Contains("Para continuar é necessário concordar", s.Executar("tap CONTINUAR"));
            s.Executar("answer OK");
            Assert.Contains("[x] Eu concordo com o Termo de Parceria", s.Executar("tap Eu concordo"));
            tela = s.Executar("tap CONTINUAR");
            Assert.Contains("Atendimentos previstos", tela);

            // Do menu, o termo só para leitura
            tela = s.Executar("item 5");
            Assert.Contains("== Termo de Parceria ==", tela);
            Assert.DoesNotContain("(CONTINUAR)", tela);
            Assert.DoesNotContain("Eu concordo", tela);
            // A restart after acceptance lands on the menu, so the acceptance outlives the
            // restart.
            Assert.Contains("Atendimentos previstos", s.Reiniciar());
        }

        [Fact]
        public void TermoRecusadoPelaApiFicaNoTermoESairLimpaAsCredenciais()
        {
            using var s = new Sessao();
            s.Entrar("parceiro@example.com");
            // Signing in stores the email in the session's credentials file, which the SAIR step
            // later empties.
            Assert.Contains("parceiro@example.com", File.ReadAllText(s.Arquivo));
            // Parar comes before CONTINUAR so that the term signature call fails and the error
            // alert shows.
            s.Parar();
            s.Executar("tap Eu concordo");
            Assert.Contains("Ocorreu um erro ao assinar o termo.", s.Executar("tap CONTINUAR"));
            Assert.Contains("== Termo de Parceria ==", s.Executar("answer OK"));

            // SAIR from the term leads to the sign-in screen, the one with the [senha] field.
            var tela = s.Executar("tap SAIR");
            Assert.Contains("[senha]", tela);
            Assert.DoesNotContain("parceiro@example.com", File.ReadAllText(s.Arquivo));
            // Back from the sign-in screen gives a text mentioning segundo plano rather than a
            // previous page.
            Assert.Contains("segundo plano", s.Executar("back"));
        }

        [Fact]
        public void AgendaListaOsAtendimentosEmAbertoEVerDetalhesAbreOAtendimento()
        {
            using var s = new Sessao();
            Menu(s);
            var tela = s.Executar("item 1");
            Assert.Contains("== Agenda ==", tela);
            // The seeded data has two open appointments, today at 15:00 and another at 10:00; the
            // finished Tosa is not part of the agenda.
            Assert.Equal(2, Vezes(tela, "(VER DETALHES)"));
            Assert.Contains($"Data: {DateTime.Today:dd/MM/yyyy}", tela);
            Assert.Contains("Horário: 15:00", tela);
            Assert.Contains("Horário: 10:00", tela);
            Assert.DoesNotContain("Tosa", tela);

            // The number picks the second VER DETALHES button, the Mimi appointment.
            tela = s.Executar("tap VER DETALHES 2");
            Assert.Contains("== Detalhes do atendimento ==", tela);
            Assert.Contains("Pet: Mimi", tela);

            // Ao voltar a agenda recarrega: sem atendimentos, só o quadro vazio fica
            s.Dados.Pedidos.Clear();
            tela = s.Executar("back");
            Assert.Contains("Não há serviços agendados.", tela);
            Assert.DoesNotContain("(VER DETALHES)", tela);
        }

        [Fact]
        public void DetalheMostraClienteEnderecoEPetEIniciarMostraFinalizarQueAbreOChecklist()
        {
            using var s = new Sessao();
            Menu(s);
            s.Executar("item 1");
            var tela = s.Executar("tap VER DETALHES");
            foreach (var texto in new[] { "Banho", $"Data: {DateTime.Today:dd/MM/yyyy}", "Horário: 15:00", "Cliente: Maria Cliente",
                "Endereço: Avenida Rio Branco, 100 Apto 101", "Centro - Rio de Janeiro/RJ", "CEP: 20040-020", "Pet: Rex", "Raça: Labrador", "(INICIAR)" })
                Assert.Contains(texto, tela);
            Assert.DoesNotContain("(FINALIZAR)", tela);

            // Starting swaps INICIAR for FINALIZAR on the same screen.
            tela = s.Executar("tap INICIAR");
            Assert.Contains("(FINALIZAR)", tela);
            Assert.DoesNotContain("(INICIAR)", tela);

            tela = s.Executar("tap FINALIZAR");
            Assert.Contains("== Checklist ==", tela);
            Assert.Contains("Pet conferido com o pedido", tela);
        }

        [Fact]
        public void IniciarAntesDoDiaERecusadoEOStatusVoltaDaApi()
        {
            using var s = new Sessao();
            Menu(s);
            s.Executar("item 1", "tap VER DETALHES 2");
            // The second appointment is not for today, so starting it is refused and the button
            // stays INICIAR.
            Assert.Contains("Não foi possível iniciar o serviço.", s.Executar("tap INICIAR"));
            Assert.Contains("(INICIAR)", s.Executar("answer OK"));

            // The first appointment is started and left; reopening it must show FINALIZAR, so the
            // status comes from reloaded data, not from the page left behind.
            s.Executar("back", "tap VER DETALHES", "tap INICIAR", "back");
            var tela = s.Executar("tap VER DETALHES");
            Assert.Contains("(FINALIZAR)", tela);
            Assert.DoesNotContain("(INICIAR)", tela);
        }

        [Fact]
        public void FinalizarComOChecklistAceitoApareceNaAvaliacaoDoClienteENosRecebiveis()
        {
            using var s = new Sessao();
            Menu(s);
            s.Executar("item 1", "tap VER DETALHES", "tap INICIAR");
            // Nothing is ticked yet, so FINALIZAR only alerts.
            Assert.Contains("Verifique se todos os itens", s.Executar("tap FINALIZAR"));
            s.Executar("answer OK");
            // Ticks the four checklist items; each item command toggles one.
            for (var i = 1; i <= 4; i++) s.Executar($"item {i}");
            Assert.Contains("Você confirma que todos os itens do checklist estão de acordo?", s.Executar("tap FINALIZAR"));
            Assert.Contains("Serviço finalizado com sucesso.", s.Executar("answer SIM"));
            // After the success alert the app returns to the menu.
            Assert.Contains("Atendimentos previstos", s.Executar("answer OK"));

            // Only the 10:00 appointment is left open.
            Assert.Equal(1, Vezes(s.Executar("item 1"), "(VER DETALHES)"));
            s.Executar("back", "item 3");
            // In the receivables, the first month row now holds today's 15:00 service.
            var tela = s.Executar("item 1");
            Assert.Contains($"{DateTime.Today:dd/MM/yyyy} 15:00", tela);

            // Back twice to the menu, then item 6 signs out so the client can sign in.
            s.Executar("back", "back", "item 6");
            // The client's first screen shows the service just finished, dated today.
            tela = s.Entrar("cliente@example.com");
            Assert.Contains($"Data do serviço: {DateTime.Today:dd/MM/yyyy}", tela);
        }

        [Fact]
        public void ChecklistComItemNaoAceitoOuNaoConfirmadoNaoFinaliza()
        {
            using var s = new Sessao();
            Menu(s);
            s.Executar("item 1", "tap VER DETALHES", "tap INICIAR", "tap FINALIZAR", "answer OK");
            for (var i = 1; i <= 4; i++) s.Executar($"item {i}");
            // A second tap on item 2 unticks it, leaving three of the four ticked.
            var tela = s.Executar("item 2");
            Assert.Equal(3, Vezes(tela, "[x]"));
            Assert.Contains("Verifique se todos os itens", s.Executar("tap FINALIZAR"));
            s.Executar("answer OK");

            Assert.Equal(4, Vezes(s.Executar("item 2"), "[x]"));
            s.Executar("tap FINALIZAR");
            // Answering NÃO to the confirmation keeps the checklist open without finishing.
            Assert.Contains("== Checklist ==", s.Executar("answer NÃO"));
            Assert.Contains("(FINALIZAR)", s.Executar("back"));
            // Still two open appointments, so nothing was finished.
            Assert.Equal(2, Vezes(s.Executar("back"), "(VER DETALHES)"));
        }

        [Fact]
        public void AvaliacoesMostramTotalEMediaDosAtendimentosFinalizados()
        {
            // Gives the first finished, unrated appointment a rating of 4.
            using var s = new Sessao(preparar: d => d.Agendas().First(x => x.Agenda.Finalizado == 1 && x.Agenda.Avaliacao == null).Agenda.Avaliacao = 4);
            Menu(s);
            var tela = s.Executar("item 2");
            Assert.Contains("Total de avaliações: 2", tela);
            // With the new 4, a mean of 4.5 over two ratings means the other one is 5; F2 formats
            // with the current culture, as the screen is expected to.
            Assert.Contains($"Pontuação média: {4.5:F2}", tela);
            Assert.Contains("Serviço: Banho", tela);
            Assert.Contains("Serviço: Tosa", tela);
        }

        [Fact]
        public void SemAtendimentosAAgendaEAsAvaliacoesMostramOQuadroVazio()
        {
            using var s = new Sessao(preparar: d => d.Pedidos.Clear());
            Menu(s);
            var tela = s.Executar("item 1");
            Assert.Contains("Não há serviços agendados.", tela);
            Assert.DoesNotContain("(VER DETALHES)", tela);
            s.Executar("back");
            tela = s.Executar("item 2");
            Assert.Contains("Não há avaliações realizadas.", tela);
            Assert.DoesNotContain("Total de avaliações", tela);
        }

        [Fact]
        public void ApiForaDoArDaErroNaAgendaNasAvaliacoesENosRecebiveisEVoltaAoMenu()
        {
            using var s = new Sessao();
            Menu(s);
            s.Parar();
            foreach (var (item, erro) in new[] { (1, "Erro ao carregar a agenda."), (2, "Erro ao carregar as avaliações."), (3, "Erro ao carregar as participações.") })
            {
                // Each menu item's load fails with its own alert, and OK returns to the menu
                // before the next one.
                Assert.Contains(erro, s.Executar($"item {item}"));
                Assert.Contains("Atendimentos previstos", s.Executar("answer OK"));
            }
        }

        [Fact]
        public void RecebiveisPorMesEOMesComOsServicos()
        {
            // The test expects the finished Banho 20 days back and Tosa 5 days back; whether both
            // fall in one month depends on today.
            DateTime banho = DateTime.Today.AddDays(-20), tosa = DateTime.Today.AddDays(-5);
            var mesmoMes = banho.Month == tosa.Month;
            using var s = new Sessao();
            Menu(s);
            var tela = s.Executar("item 3");
            // Newest month first: when both share it the total is 230,00 (100,00 Banho plus 130,00
            // Tosa); otherwise Tosa's month alone holds 130,00.
            Assert.Contains($"Referência: {tosa:MM/yyyy} R$ {(mesmoMes ? "230,00" : "130,00")}", tela);
            Assert.Contains($"Referência: {banho:MM/yyyy}", tela);

            // Banho's month is row 1 when shared with Tosa, row 2 otherwise.
            tela = s.Executar($"item {(mesmoMes ? 1 : 2)}");
            // The Banho line carries order number 1001, the value in the current culture's format,
            // and its own date and 10:00.
            Assert.Contains($"{{img_banho}} Serviço - OS 1001 Banho R$ {100m:#,##0.00} {banho:dd/MM/yyyy} 10:00", tela);
            // Tosa is listed in this month only when it shares the month with Banho.
            Assert.Equal(mesmoMes, tela.Contains("{img_tosa} Serviço - OS 1002 Tosa"));
        }

        [Fact]
        public void NovaSenhaDoParceiroValeNoProximoInicio()
        {
            using var s = new Sessao();
            Menu(s);
            // SALVAR only shows once Alterar senha is tapped.
            Assert.DoesNotContain("(SALVAR)", s.Executar("item 4"));
            Assert.Contains("(SALVAR)", s.Executar("tap Alterar senha"));
            s.Executar("fill Nova senha = segredo2", "fill Confirmar nova senha = segredo2");
            Assert.Contains("Informações alteradas com sucesso.", s.Executar("tap SALVAR"));
            // A restart still opens the menu: the partner stays signed in after the change.
            Assert.Contains("Atendimentos previstos", s.Reiniciar());
            s.Executar("item 6");
            // Signing in again through Entrar is refused, since the password is now segredo2.
            Assert.Contains("Usuário ou senha inválidos", s.Entrar("parceiro@example.com"));
        }

        [Fact]
        public void SenhaVaziaCurtaSemConfirmacaoOuDiferenteDaoAlerta()
        {
            using var s = new Sessao();
            Menu(s);
            s.Executar("item 4", "tap Alterar senha");
            // The fields keep what earlier steps filled, so each step clears one check and reaches
            // the next: empty, then too short, then unconfirmed, then mismatched.
            foreach (var (comando, alerta) in new[] { ("", "Informe a nova senha de acesso."), ("fill Nova senha = abc", "A nova senha deve ter pelo menos 6 caracteres."),
                ("fill Nova senha = segredo2", "Confirme a nova senha de acesso."), ("fill Confirmar nova senha = segredo3", "As senhas não conferem.") })
            {
                s.Executar(comando);
                Assert.Contains(alerta, s.Executar("tap SALVAR"));
                // OK closes each alert so the next SALVAR starts from the form.
                s.Executar("answer OK");
            }
        }

        [Fact]
        public void SairDoMenuLimpaAsCredenciaisEOProximoInicioMostraAIntroducao()
        {
            using var s = new Sessao();
            Menu(s);
            // Item 6 signs out to the sign-in screen.
            Assert.Contains("[senha]", s.Executar("item 6"));
            Assert.Contains("segundo plano", s.Executar("back"));
            // With the credentials cleared, a restart shows the introduction instead of the menu.
            Assert.Contains("Introducao01", s.Reiniciar());
        }
    }
}
