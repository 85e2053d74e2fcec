using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Api;
using Aparelho;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuabeRio.Models;
using QuabeRio.Utils;
using Xunit;

namespace Tests
{
    public class PedidosTests
    {
        /// <summary>O aparelho já conectado (credenciais salvas) a uma Api cujos dados o teste vê.</summary>
        sealed class Sessao : IDisposable
        {
            readonly WebApplication web = Task.Run(() => Servidor.IniciarAsync()).GetAwaiter().GetResult();
            readonly string arquivo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            readonly Celular celular;
            public readonly Dados Dados;
            public string Tela;

            public Sessao(string email = "cliente@example.com")
            {
                Dados = web.Services.GetRequiredService<Dados>();
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(new { Email = email, Senha = Validar.SHA1Encode("segredo1") }));
                celular = new Celular(arquivo, Servidor.Url(web));
                Tela = celular.Tela();
            }

            public string X(params string[] comandos)
            {
                foreach (var c in comandos) Tela = celular.Executar(c);
                return Tela;
            }

            public Usuario Cliente => Dados.Usuario(1);

            public Pet Pet(string nome) => Cliente.Pet.First(p => p.Nome == nome);

            public Servico Servico(Pet pet, string nome) => Dados.Catalogo.First(x => x.TipoPet == pet.TipoPet && x.Enquadramento == pet.Enquadramento && x.Servico.Nome == nome).Servico;

            public PedidoCompra Comprar(Pet pet, string servico, params DateTime[] datas) =>
                Dados.Agendar(Dados.NovoPedido(Cliente, DateTime.Now, TipoPagamento.Dinheiro, null), Servico(pet, servico), pet, datas);

            public void Dispose()
            {
                celular.Dispose();
                Task.Run(async () => { await web.StopAsync(); await web.DisposeAsync(); }).GetAwaiter().GetResult();
                File.Delete(arquivo);
            }
        }

        static readonly DateTime Hoje = DateTime.Today;

        static string D(DateTime d) => d.ToString("dd/MM/yyyy");

        static string Dia(DateTime d) => d.ToString("yyyy-MM-dd");

        /// <summary>Um dia de banho (segunda a sábado) a partir de hoje + n.</summary>
        static DateTime DiaDeBanho(int n)
        {
            var d = Hoje.AddDays(n);
            return d.DayOfWeek == DayOfWeek.Sunday ? d.AddDays(1) : d;
        }

        [Fact]
        public void MenuPedeAvaliacaoDoServicoFinalizadoEGuardaANota()
        {
            using var s = new Sessao();
            Assert.Contains("-- popup --", s.Tela);
            Assert.Contains("Descrição do serviço: Tosa", s.Tela);
            Assert.Contains("Data do serviço: " + D(Hoje.AddDays(-5)), s.Tela);

            Assert.Contains("Avaliação enviada com sucesso.", s.X("tap ☆ 4", "tap ENVIAR"));
            Assert.DoesNotContain("-- popup --", s.X("answer OK"));
            Assert.Equal(4, s.Dados.Agendas().Single(x => x.Compra.ServicoDescricao == "Tosa").Agenda.Avaliacao);

            // Não é pedida de novo: nem ao voltar ao menu, nem na próxima entrada
            Assert.DoesNotContain("-- popup --", s.X("item 2", "back"));
            s.X("item 9", "fill e-mail = cliente@example.com", "fill senha = segredo1", "tap ENTRAR");
            Assert.Contains("Meus Pedidos", s.Tela);
            Assert.DoesNotContain("-- popup --", s.Tela);
        }

        [Fact]
        public void MeusPedidosMostraOsPedidosEVerDetalhesOsItensComSuasDatas()
        {
            using var s = new Sessao();
            var tela = s.X("back", "item 2");
            Assert.Contains("Status: Pago", tela);
            Assert.Contains("Data: " + D(Hoje.AddDays(-25)), tela);
            Assert.Contains("Número do pedido: 000001", tela);
            Assert.Contains("Valor total: R$ 230,00", tela);
            Assert.Contains("Desconto: R$ 0,00", tela);
            Assert.Contains("Parcelamento: 1x", tela);

            tela = s.X("tap VER DETALHES 3");
            Assert.Contains("Detalhes do Pedido", tela);
            Assert.Contains("Banho", tela);
            Assert.Contains("Data: " + D(Hoje.AddDays(-20)) + " às 10:00", tela);
            Assert.Contains("Tosa", tela);
            Assert.Contains("Data: " + D(Hoje.AddDays(-5)) + " às 14:00", tela);
            Assert.Single(tela.Split("(AVALIAR)").Skip(1));
        }

        [Fact]
        public void AvaliarNosDetalhesAbreUmPopupPorAgendamentoSemAvaliacao()
        {
            using var s = new Sessao();
            s.X("back");
            var pacote = s.Comprar(s.Pet("Rex"), "Pacote quinzenal de banho", Hoje.AddDays(-10).AddHours(9), Hoje.AddDays(-3).AddHours(9));
            pacote.PedidoAgenda.ForEach(s.Dados.Finalizar);

            var tela = s.X("item 2", "tap VER DETALHES 1", "tap AVALIAR");
            Assert.Contains("Descrição do serviço: 2º item do Pacote quinzenal de banho", tela);
            tela = s.X("tap ☆ 5", "tap ENVIAR", "answer OK");
            Assert.Contains("Descrição do serviço: 1º item do Pacote quinzenal de banho", tela);
            Assert.DoesNotContain("-- popup --", s.X("tap ☆ 3", "tap ENVIAR", "answer OK"));
            Assert.Equal(new int?[] { 3, 5 }, pacote.PedidoAgenda.Select(a => a.Avaliacao));
        }

        [Fact]
        public void AbrirReclamacaoRegistraEOBotaoSomeDoItem()
        {
            using var s = new Sessao();
            var tela = s.X("back", "item 2", "tap VER DETALHES 3");
            Assert.Equal(2, tela.Split("(ABRIR RECLAMAÇÃO)").Length - 1);

            tela = s.X("tap ABRIR RECLAMAÇÃO 2", "fill textReclamacao = A tosa ficou curta demais", "tap ENVIAR");
            Assert.Contains("Reclamação registrada com sucesso.", tela);
            tela = s.X("answer OK");
            Assert.Contains("Detalhes do Pedido", tela);
            Assert.Equal(1, tela.Split("(ABRIR RECLAMAÇÃO)").Length - 1);
            var tosa = s.Dados.Agendas().Single(x => x.Compra.ServicoDescricao == "Tosa").Compra;
            Assert.Equal("A tosa ficou curta demais", s.Dados.Reclamacoes[tosa.Id]);
        }

        [Fact]
        public void ReagendarMudaADataUmaVezSo()
        {
            using var s = new Sessao();
            var dia = DiaDeBanho(2);
            var tela = s.X("back", "item 3");
            Assert.Contains("Data: " + D(DiaDeBanho(7)) + " às 10:00", tela);
            Assert.Single(tela.Split("(REAGENDAR)").Skip(1));

            tela = s.X("tap REAGENDAR", "answer " + Dia(dia));
            Assert.Contains("Escolha um horário:", tela);
            Assert.Contains("(08:00h)", tela);
            Assert.Contains("(17:00h)", tela);
            Assert.Contains("Serviço reagendado com sucesso.", s.X("answer 11:00h"));
            tela = s.X("answer OK");
            Assert.Contains("Data: " + D(dia) + " às 11:00", tela);
            Assert.DoesNotContain("(REAGENDAR)", tela);
        }

        [Fact]
        public void MinhaAgendaListaOsDiasEOsServicosDeCadaDia()
        {
            using var s = new Sessao();
            var tela = s.X("back", "item 6");
            Assert.Contains("1. Data: " + D(Hoje), tela);
            Assert.Contains("2. Data: " + D(DiaDeBanho(7)), tela);

            tela = s.X("item 2");
            Assert.Contains(D(DiaDeBanho(7)), tela);
            Assert.Contains("Banho às 10:00", tela);
            Assert.Contains("Pet: Mimi", tela);
        }

        [Fact]
        public void FaleConoscoEnviaASolicitacao()
        {
            using var s = new Sessao();
            s.X("back", "item 8", "fill textSolicitacao = Adorei o banho", "pick Tipo de solicitação = Elogio");
            Assert.Contains("Solicitação enviada com sucesso.", s.X("tap ENVIAR"));
            Assert.Contains("Meus Pedidos", s.X("answer OK"));
            var enviada = Assert.Single(s.Dados.Solicitacoes);
            Assert.Equal((0, "Elogio", "Adorei o banho", 1), (enviada.Tipo, enviada.Nome, enviada.Descricao, enviada.UsuarioId));
        }

        [Fact]
        public void SemPedidosAsListasMostramOQuadroVazio()
        {
            using var s = new Sessao("novo@example.com");
            Assert.Contains("Não há pedidos realizados.", s.X("item 2"));
            Assert.Contains("Não há pedidos em aberto.", s.X("back", "item 3"));
            Assert.Contains("Não há pedidos realizados.", s.X("back", "item 6"));
        }

        [Fact]
        public void EnviosIncompletosDaoSeusAlertasENadaChegaAApi()
        {
            using var s = new Sessao();
            // Avaliação sem estrelas: a Api recusa e o popup fica
            var tela = s.X("tap ENVIAR");
            Assert.Contains("Não foi possível enviar a avaliação.", tela);
            Assert.Contains("-- popup --", s.X("answer OK"));

            Assert.Contains("Nenhuma reclamação informada.", s.X("back", "item 2", "tap VER DETALHES 3", "tap ABRIR RECLAMAÇÃO 2", "tap ENVIAR"));
            Assert.Contains("Abrir Reclamação", s.X("answer OK"));

            Assert.Contains("Nenhuma solicitação informada.", s.X("back", "back", "back", "item 8", "tap ENVIAR"));
            Assert.Contains("Informe o tipo de solicitação.", s.X("answer OK", "fill textSolicitacao = Uma dúvida", "tap ENVIAR"));
            Assert.Contains("Fale Conosco", s.X("answer OK"));

            Assert.Empty(s.Dados.Reclamacoes);
            Assert.Empty(s.Dados.Solicitacoes);
            Assert.Null(s.Dados.Agendas().Single(x => x.Compra.ServicoDescricao == "Tosa").Agenda.Avaliacao);
        }

        [Fact]
        public void ReagendarRecusaDiaPassadoFechadoSemCoberturaEMenosDe24h()
        {
            using var s = new Sessao();
            s.X("back", "item 3");
            Assert.Contains("Não há mais horários disponíveis para este dia.", s.X("tap REAGENDAR", "answer " + Dia(Hoje.AddDays(-1))));
            var domingo = Hoje.AddDays(7 - (int)Hoje.DayOfWeek);
            Assert.Contains("Este dia não está disponível.", s.X("answer OK", "tap REAGENDAR", "answer " + Dia(domingo)));

            s.Cliente.Cep = "01310-100";
            Assert.Contains("Este dia não está disponível.", s.X("answer OK", "tap REAGENDAR", "answer " + Dia(DiaDeBanho(2))));
            s.Cliente.Cep = "20040-020";

            // Amanhã às 08:00 fica a menos de 24 h depois das 08:00 de hoje
            var amanha = Hoje.AddDays(1);
            s.Servico(s.Pet("Mimi"), "Banho").Semana.Domingo = 1;
            var tela = s.X("answer OK", "tap REAGENDAR", "answer " + Dia(amanha), "answer 08:00h");
            Assert.Contains(amanha.AddHours(8) - DateTime.Now < TimeSpan.FromHours(24)
                ? "Só é possível agendar serviços com no mínimo 24h de antecedência." : "Serviço reagendado com sucesso.", tela);
        }

        [Fact]
        public void ReagendarParaHorarioTomadoOuJaReagendadoDaSuasMensagens()
        {
            using var s = new Sessao();
            var dia = DiaDeBanho(2);
            var agenda = s.Dados.Agendas().Single(x => x.Agenda.PermitidoReagendar).Agenda;

            // Outro pedido toma o horário enquanto a lista está aberta
            s.X("back", "item 3", "tap REAGENDAR", "answer " + Dia(dia));
            s.Comprar(s.Pet("Mimi"), "Banho", dia.AddHours(11));
            Assert.Contains("Este horário não está mais disponível.", s.X("answer 11:00h"));

            // O agendamento é reagendado por outro meio enquanto a lista está aberta
            s.X("answer OK", "tap REAGENDAR", "answer " + Dia(dia));
            agenda.Reagendado = 1;
            Assert.Contains("Erro ao reagendar o serviço. Por favor, tente novamente.", s.X("answer 12:00h"));
            Assert.Equal(DiaDeBanho(7).AddHours(10), agenda.DataInicial);
        }

        [Fact]
        public void ServicoDoDiaTodoApareceSemHorarioEReagendaParaAs8h()
        {
            using var s = new Sessao();
            var rex = s.Pet("Rex");
            var dia = Hoje.AddDays(3);
            var novo = Hoje.AddDays(4);
            var agenda = s.Comprar(rex, "Day care", dia.AddHours(8)).PedidoAgenda[0];

            var tela = s.X("back", "item 2", "tap VER DETALHES 1");
            Assert.Contains("Data: " + D(dia), tela);
            Assert.DoesNotContain(" às ", tela);

            tela = s.X("back", "back", "item 3");
            Assert.Contains("Data: " + D(dia), tela);
            Assert.DoesNotContain(D(dia) + " às", tela);
            Assert.Contains("Serviço reagendado com sucesso.", s.X("tap REAGENDAR 2", "answer " + Dia(novo)));
            Assert.Equal(novo.AddHours(8), agenda.DataInicial);
            Assert.Equal(novo.AddHours(18), agenda.DataFinal);

            tela = s.X("answer OK", "back", "item 6", "item 2");
            Assert.Contains(D(novo), tela);
            Assert.Contains("Day care", tela);
            Assert.Contains("Pet: Rex", tela);
            Assert.DoesNotContain(" às ", tela);
        }
    }
}
