using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Api;
using Aparelho;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests
{
    /// <summary>O lado do parceiro: termo, agenda, atendimento com checklist, avaliações, recebíveis, senha e saída.</summary>
    public class ColaboradorTests : IDisposable
    {
        readonly string dados = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose() => File.Delete(dados);

        static string Entrar(Celular c, string email = "parceiro@example.com")
        {
            if (c.Tela().Contains("Introducao01")) c.Executar("tap ENTRAR");
            c.Executar($"fill E-mail = {email}");
            c.Executar("fill Senha = segredo1");
            return c.Executar("tap ENTRAR");
        }

        /// <summary>Entra como parceiro e aceita o termo.</summary>
        static string Menu(Celular c)
        {
            Entrar(c);
            c.Executar("tap Eu concordo");
            return c.Executar("tap CONTINUAR");
        }

        static int Vezes(string tela, string texto) => Regex.Matches(tela, Regex.Escape(texto)).Count;

        [Fact]
        public async Task TermoAceitoAbreOMenuEOProximoInicioVaiDiretoAoMenu()
        {
            await using var api = await Servidor.IniciarAsync();
            using (var c = new Celular(dados, Servidor.Url(api)))
            {
                var tela = Entrar(c);
                Assert.Contains("== Termo de Parceria ==", tela);
                Assert.Contains("Para continuar é necessário concordar", c.Executar("tap CONTINUAR"));
                c.Executar("answer OK");
                Assert.Contains("[x] Eu concordo com o Termo de Parceria", c.Executar("tap Eu concordo"));
                tela = c.Executar("tap CONTINUAR");
                Assert.Contains("Atendimentos previstos", tela);

                // Do menu, o termo só para leitura
                tela = c.Executar("item 5");
                Assert.Contains("== Termo de Parceria ==", tela);
                Assert.DoesNotContain("(CONTINUAR)", tela);
                Assert.DoesNotContain("Eu concordo", tela);
            }
            using var d = new Celular(dados, Servidor.Url(api));
            Assert.Contains("Atendimentos previstos", d.Tela());
        }

        [Fact]
        public async Task TermoRecusadoPelaApiFicaNoTermoESairLimpaAsCredenciais()
        {
            await using var api = await Servidor.IniciarAsync();
            using var c = new Celular(dados, Servidor.Url(api));
            Entrar(c);
            Assert.Contains("parceiro@example.com", File.ReadAllText(dados));
            await api.StopAsync();
            c.Executar("tap Eu concordo");
            Assert.Contains("Ocorreu um erro ao assinar o termo.", c.Executar("tap CONTINUAR"));
            Assert.Contains("== Termo de Parceria ==", c.Executar("answer OK"));

            var tela = c.Executar("tap SAIR");
            Assert.Contains("[senha]", tela);
            Assert.DoesNotContain("parceiro@example.com", File.ReadAllText(dados));
            Assert.Contains("segundo plano", c.Executar("back"));
        }

        [Fact]
        public void AgendaListaOsAtendimentosEmAbertoEVerDetalhesAbreOAtendimento()
        {
            using var c = new Celular(dados);
            Menu(c);
            var tela = c.Executar("item 1");
            Assert.Contains("== Agenda ==", tela);
            Assert.Equal(2, Vezes(tela, "(VER DETALHES)"));
            Assert.Contains($"Data: {DateTime.Today:dd/MM/yyyy}", tela);
            Assert.Contains("Horário: 15:00", tela);
            Assert.Contains("Horário: 10:00", tela);
            Assert.DoesNotContain("Tosa", tela);

            tela = c.Executar("tap VER DETALHES 2");
            Assert.Contains("== Detalhes do atendimento ==", tela);
            Assert.Contains("Pet: Mimi", tela);
        }

        [Fact]
        public void DetalheMostraClienteEnderecoEPetEIniciarMostraFinalizarQueAbreOChecklist()
        {
            using var c = new Celular(dados);
            Menu(c);
            c.Executar("item 1");
            var tela = c.Executar("tap VER DETALHES");
            foreach (var texto in new[] { "Banho", $"Data: {DateTime.Today:dd/MM/yyyy}", "Horário: 15:00", "Cliente: Maria Cliente",
                "Endereço: Avenida Rio Branco, 100 Apto 101", "Centro - Rio de Janeiro/RJ", "CEP: 20040-020", "Pet: Rex", "Raça: Labrador", "(INICIAR)" })
                Assert.Contains(texto, tela);
            Assert.DoesNotContain("(FINALIZAR)", tela);

            tela = c.Executar("tap INICIAR");
            Assert.Contains("(FINALIZAR)", tela);
            Assert.DoesNotContain("(INICIAR)", tela);

            tela = c.Executar("tap FINALIZAR");
            Assert.Contains("== Checklist ==", tela);
            Assert.Contains("Pet conferido com o pedido", tela);
        }

        [Fact]
        public void IniciarAntesDoDiaERecusadoEOStatusVoltaDaApi()
        {
            using var c = new Celular(dados);
            Menu(c);
            c.Executar("item 1");
            c.Executar("tap VER DETALHES 2");
            Assert.Contains("Não foi possível iniciar o serviço.", c.Executar("tap INICIAR"));
            Assert.Contains("(INICIAR)", c.Executar("answer OK"));

            c.Executar("back");
            c.Executar("tap VER DETALHES");
            c.Executar("tap INICIAR");
            c.Executar("back");
            var tela = c.Executar("tap VER DETALHES");
            Assert.Contains("(FINALIZAR)", tela);
            Assert.DoesNotContain("(INICIAR)", tela);
        }

        [Fact]
        public void FinalizarComOChecklistAceitoApareceNaAvaliacaoDoClienteENosRecebiveis()
        {
            using var c = new Celular(dados);
            Menu(c);
            c.Executar("item 1");
            c.Executar("tap VER DETALHES");
            c.Executar("tap INICIAR");
            Assert.Contains("Verifique se todos os itens", c.Executar("tap FINALIZAR"));
            c.Executar("answer OK");
            for (var i = 1; i <= 4; i++) c.Executar($"item {i}");
            Assert.Contains("Você confirma que todos os itens do checklist estão de acordo?", c.Executar("tap FINALIZAR"));
            Assert.Contains("Serviço finalizado com sucesso.", c.Executar("answer SIM"));
            Assert.Contains("Atendimentos previstos", c.Executar("answer OK"));

            Assert.Equal(1, Vezes(c.Executar("item 1"), "(VER DETALHES)"));
            c.Executar("back");
            c.Executar("item 3");
            var tela = c.Executar("item 1");
            Assert.Contains($"{DateTime.Today:dd/MM/yyyy} 15:00", tela);

            c.Executar("back");
            c.Executar("back");
            c.Executar("item 6");
            tela = Entrar(c, "cliente@example.com");
            Assert.Contains($"Data do serviço: {DateTime.Today:dd/MM/yyyy}", tela);
        }

        [Fact]
        public void ChecklistComItemNaoAceitoOuNaoConfirmadoNaoFinaliza()
        {
            using var c = new Celular(dados);
            Menu(c);
            c.Executar("item 1");
            c.Executar("tap VER DETALHES");
            c.Executar("tap INICIAR");
            c.Executar("tap FINALIZAR");
            c.Executar("answer OK");
            for (var i = 1; i <= 4; i++) c.Executar($"item {i}");
            var tela = c.Executar("item 2");
            Assert.Equal(3, Vezes(tela, "[x]"));
            Assert.Contains("Verifique se todos os itens", c.Executar("tap FINALIZAR"));
            c.Executar("answer OK");

            Assert.Equal(4, Vezes(c.Executar("item 2"), "[x]"));
            c.Executar("tap FINALIZAR");
            Assert.Contains("== Checklist ==", c.Executar("answer NÃO"));
            Assert.Contains("(FINALIZAR)", c.Executar("back"));
            Assert.Equal(2, Vezes(c.Executar("back"), "(VER DETALHES)"));
        }

        [Fact]
        public async Task AvaliacoesMostramTotalEMediaDosAtendimentosFinalizados()
        {
            await using var api = await Servidor.IniciarAsync();
            api.Services.GetRequiredService<Dados>().Agendas().First(x => x.Agenda.Finalizado == 1 && x.Agenda.Avaliacao == null).Agenda.Avaliacao = 4;
            using var c = new Celular(dados, Servidor.Url(api));
            Menu(c);
            var tela = c.Executar("item 2");
            Assert.Contains("Total de avaliações: 2", tela);
            Assert.Contains($"Pontuação média: {4.5:F2}", tela);
            Assert.Contains("Serviço: Banho", tela);
            Assert.Contains("Serviço: Tosa", tela);
        }

        [Fact]
        public async Task SemAtendimentosAAgendaEAsAvaliacoesMostramOQuadroVazio()
        {
            await using var api = await Servidor.IniciarAsync();
            api.Services.GetRequiredService<Dados>().Pedidos.Clear();
            using var c = new Celular(dados, Servidor.Url(api));
            Menu(c);
            var tela = c.Executar("item 1");
            Assert.Contains("Não há serviços agendados.", tela);
            Assert.DoesNotContain("(VER DETALHES)", tela);
            c.Executar("back");
            tela = c.Executar("item 2");
            Assert.Contains("Não há avaliações realizadas.", tela);
            Assert.DoesNotContain("Total de avaliações", tela);
        }

        [Fact]
        public async Task ApiForaDoArDaErroNaAgendaNasAvaliacoesENosRecebiveisEVoltaAoMenu()
        {
            await using var api = await Servidor.IniciarAsync();
            using var c = new Celular(dados, Servidor.Url(api));
            Menu(c);
            await api.StopAsync();
            foreach (var (item, erro) in new[] { (1, "Erro ao carregar a agenda."), (2, "Erro ao carregar as avaliações."), (3, "Erro ao carregar as participações.") })
            {
                Assert.Contains(erro, c.Executar($"item {item}"));
                Assert.Contains("Atendimentos previstos", c.Executar("answer OK"));
            }
        }

        [Fact]
        public void RecebiveisPorMesEOMesComOsServicos()
        {
            DateTime banho = DateTime.Today.AddDays(-20), tosa = DateTime.Today.AddDays(-5);
            var mesmoMes = banho.Month == tosa.Month;
            using var c = new Celular(dados);
            Menu(c);
            var tela = c.Executar("item 3");
            Assert.Contains($"Referência: {tosa:MM/yyyy} R$ {(mesmoMes ? "230,00" : "130,00")}", tela);
            Assert.Contains($"Referência: {banho:MM/yyyy}", tela);

            tela = c.Executar($"item {(mesmoMes ? 1 : 2)}");
            Assert.Contains($"{{img_banho}} Serviço - OS 1001 Banho R$ {100m:#,##0.00} {banho:dd/MM/yyyy} 10:00", tela);
            Assert.Equal(mesmoMes, tela.Contains("{img_tosa} Serviço - OS 1002 Tosa"));
        }

        [Fact]
        public async Task NovaSenhaDoParceiroValeNoProximoInicio()
        {
            await using var api = await Servidor.IniciarAsync();
            using (var c = new Celular(dados, Servidor.Url(api)))
            {
                Menu(c);
                Assert.DoesNotContain("(SALVAR)", c.Executar("item 4"));
                Assert.Contains("(SALVAR)", c.Executar("tap Alterar senha"));
                c.Executar("fill Nova senha = segredo2");
                c.Executar("fill Confirmar nova senha = segredo2");
                Assert.Contains("Informações alteradas com sucesso.", c.Executar("tap SALVAR"));
            }
            using var d = new Celular(dados, Servidor.Url(api));
            Assert.Contains("Atendimentos previstos", d.Tela());
            d.Executar("item 6");
            Assert.Contains("Usuário ou senha inválidos", Entrar(d));
        }

        [Fact]
        public void SenhaVaziaCurtaSemConfirmacaoOuDiferenteDaoAlerta()
        {
            using var c = new Celular(dados);
            Menu(c);
            c.Executar("item 4");
            c.Executar("tap Alterar senha");
            foreach (var (comando, alerta) in new[] { ("", "Informe a nova senha de acesso."), ("fill Nova senha = abc", "A nova senha deve ter pelo menos 6 caracteres."),
                ("fill Nova senha = segredo2", "Confirme a nova senha de acesso."), ("fill Confirmar nova senha = segredo3", "As senhas não conferem.") })
            {
                c.Executar(comando);
                Assert.Contains(alerta, c.Executar("tap SALVAR"));
                c.Executar("answer OK");
            }
        }

        [Fact]
        public void SairDoMenuLimpaAsCredenciaisEOProximoInicioMostraAIntroducao()
        {
            using (var c = new Celular(dados))
            {
                Menu(c);
                Assert.Contains("[senha]", c.Executar("item 6"));
                Assert.Contains("segundo plano", c.Executar("back"));
            }
            using var d = new Celular(dados);
            Assert.Contains("Introducao01", d.Tela());
        }
    }
}
