using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aparelho;
using Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuabeRio.Models;
using QuabeRio.Utils;
using Xunit;

namespace Tests
{
    public class PetsTests
    {
        /// <summary>O aparelho já com as credenciais salvas (entra sozinho) diante de uma Api própria, cujos dados o teste lê.</summary>
        sealed class Sessao : IDisposable
        {
            public readonly WebApplication Api = Task.Run(() => Servidor.IniciarAsync()).GetAwaiter().GetResult();
            public readonly Celular C;
            readonly string dados = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            public Sessao(string email = "cliente@example.com")
            {
                File.WriteAllText(dados, JsonConvert.SerializeObject(new { Email = email, Senha = Validar.SHA1Encode("segredo1") }));
                C = new Celular(dados, Servidor.Url(Api));
                if (C.Tela().Contains("-- popup --")) C.Executar("back");
            }

            public Usuario Usuario(string email) => Api.Services.GetRequiredService<Dados>().Usuarios.First(x => x.Email == email);

            public void Dispose()
            {
                C.Dispose();
                Task.Run(() => Api.StopAsync()).GetAwaiter().GetResult();
                File.Delete(dados);
            }
        }

        [Fact]
        public void MeusPetsListaEDeletaAteOQuadroVazio()
        {
            using var s = new Sessao();
            var tela = s.C.Executar("item 4");
            Assert.Contains("1. Nome: Rex - Raça: Labrador", tela);
            Assert.Contains("2. Nome: Mimi - Raça: Persa", tela);

            Assert.Contains("Deseja deletar este PET?", s.C.Executar("hold 2 Deletar"));
            Assert.Contains("Mimi", s.C.Executar("answer NÃO"));
            s.C.Executar("hold 2 Deletar");
            tela = s.C.Executar("answer SIM");
            Assert.DoesNotContain("Mimi", tela);
            s.C.Executar("hold 1 Deletar");
            Assert.Contains("Não há Pets cadastrados.", s.C.Executar("answer SIM"));
            Assert.Empty(s.Usuario("cliente@example.com").Pet);

            // O menu sabe que não há mais pets: "Serviços" pede um antes e abre o cadastro sobre a lista vazia
            s.C.Executar("back");
            Assert.Contains("Antes de continuar, fala pra gente sobre seu(s) filhote(s)?", s.C.Executar("item 1"));
            Assert.Contains("== Cadastrar PET ==", s.C.Executar("answer SIM"));
            Assert.Contains("Não há Pets cadastrados.", s.C.Executar("back"));
        }

        [Fact]
        public void CadastrarNovoPetSalvaNaApiEVoltaAoMenu()
        {
            using var s = new Sessao();
            s.C.Executar("item 5");
            s.C.Executar("answer Cadastro do Pet");
            Assert.Contains("== Cadastrar PET ==", s.C.Executar("answer Cadastrar novo Pet"));
            s.C.Executar("pick Espécie = Cão");
            s.C.Executar("pick Raça = Shih Tzu");
            s.C.Executar("pick Tamanho do pelo = Pelo longo");
            s.C.Executar("fill Nome = Bolinha");
            s.C.Executar("fill Data de nascimento = 10102022");
            s.C.Executar("pick Alergia = Nenhuma");
            s.C.Executar("pick Gênero = Macho");
            s.C.Executar("tap Meu PET é agressivo");
            Assert.Contains("Pet cadastrado com sucesso.", s.C.Executar("tap SALVAR"));
            Assert.Contains("== Menu ==", s.C.Executar("answer OK"));

            var pet = s.Usuario("cliente@example.com").Pet.Single(x => x.Nome == "Bolinha");
            Assert.Equal((TipoPet.Cao, "M", 5, 2, "Nenhuma", 1, new DateTime(2022, 10, 10)),
                (pet.TipoPet, pet.Genero, pet.RacaId, pet.Enquadramento, pet.Alergia, pet.Agressivo, pet.DataNascimento));
            Assert.Contains("3. Nome: Bolinha - Raça: Shih Tzu", s.C.Executar("item 4"));
        }

        [Fact]
        public void EditarPetPreencheOFormularioTravaEspecieERacaESalva()
        {
            using var s = new Sessao();
            s.C.Executar("item 5");
            s.C.Executar("answer Cadastro do Pet");
            s.C.Executar("answer Editar meu Pet");
            var tela = s.C.Executar("item 2");
            Assert.Contains("== Editar o PET ==", tela);
            Assert.Contains("<Espécie>: Gato  opções: Gato | Cão | Outro  desabilitado", tela);
            Assert.Contains("<Raça>: Persa  opções: Siamês | Persa | Sem raça definida  desabilitado", tela);
            Assert.Contains("[Nome] Mimi", tela);
            Assert.Contains("[Data de nascimento] 15/08/2021", tela);
            Assert.Contains("<Alergia>: Shampoo", tela);
            Assert.Contains("<Fêmea>: Fêmea", tela);
            Assert.DoesNotContain("Tamanho do pelo", tela);
            Assert.Contains("seletor desabilitado", s.C.Executar("pick Espécie = Cão"));

            s.C.Executar("fill Nome = Mimosa");
            s.C.Executar("pick Alergia = Outra");
            s.C.Executar("fill textAlergia = Pólen");
            Assert.Contains("Dados atualizados com sucesso.", s.C.Executar("tap SALVAR"));
            s.C.Executar("answer OK");

            var pet = s.Usuario("cliente@example.com").Pet.Single(x => x.Id == 2);
            Assert.Equal(("Mimosa", "Pólen", "F", 2), (pet.Nome, pet.Alergia, pet.Genero, pet.Enquadramento));
            // Uma alergia fora da lista volta como "Outra" com o seu texto
            s.C.Executar("item 5");
            s.C.Executar("answer Cadastro do Pet");
            s.C.Executar("answer Editar meu Pet");
            tela = s.C.Executar("item 2");
            Assert.Contains("<Alergia>: Outra", tela);
            Assert.Contains("[Alergia] Pólen", tela);
        }

        [Fact]
        public void PreferenciasDeUmPetSemElasSaoSalvasEVoltamPreenchidas()
        {
            using var s = new Sessao();
            s.C.Executar("item 4");
            var tela = s.C.Executar("item 2");
            Assert.Contains("== Cadastrar Preferências ==", tela);
            Assert.Contains("opções: Neutro | Lavanda | Talco | Sem perfume", tela);
            Assert.Contains("[x] Escolher cor", tela);
            Assert.Contains("11. {#FFFFFF}", tela);

            tela = s.C.Executar("item 3");
            Assert.Contains("Cor selecionada:" + Environment.NewLine + "      {#FFC000}", tela);
            s.C.Executar("pick pickerAcessorios = Colocar laços");
            s.C.Executar("pick pickerPerfumes = Talco");
            s.C.Executar("pick pickerBanho = Mensal");
            s.C.Executar("pick pickerLocalBanho = Tanque");
            s.C.Executar("pick pickerTosa = Semestral");
            s.C.Executar("fill textObservacoes = Tem medo de secador");
            Assert.Contains("Preferências atualizadas.", s.C.Executar("tap SALVAR"));
            Assert.Contains("== Menu ==", s.C.Executar("answer OK"));

            s.C.Executar("item 4");
            tela = s.C.Executar("item 2");
            foreach (var t in new[] { "<>: Colocar laços", "<>: Talco", "<>: Mensal", "<>: Tanque", "<>: Semestral", "[] Tem medo de secador", "{#FFC000}" })
                Assert.Contains(t, tela);
        }

        [Fact]
        public void SemPreferenciaDeCorOPetVoltaComAFrase()
        {
            using var s = new Sessao();
            s.C.Executar("item 4");
            Assert.Contains("{#01AFF0}", s.C.Executar("item 1"));
            var tela = s.C.Executar("tap Escolher cor");
            Assert.Contains("Não tenho preferência.", tela);
            Assert.DoesNotContain("{#FF99FF}", tela);
            s.C.Executar("tap SALVAR");
            s.C.Executar("answer OK");
            Assert.Equal("Sem preferência", s.Usuario("cliente@example.com").Pet[0].PreferenciaPet.CorAcessorio);

            s.C.Executar("item 4");
            tela = s.C.Executar("item 1");
            Assert.Contains("[ ] Escolher cor", tela);
            Assert.Contains("Não tenho preferência.", tela);
            Assert.Contains("<>: Colocar gravata", tela);
        }

        [Fact]
        public void CadastrarPetAvisosEEscolhasQueDependemDeOutras()
        {
            using var s = new Sessao();
            s.C.Executar("item 5");
            s.C.Executar("answer Cadastro do Pet");
            s.C.Executar("answer Cadastrar novo Pet");
            // Todos os obrigatórios avisam de uma vez (espécie, nome, data, raça, alergia)
            var tela = s.C.Executar("tap SALVAR");
            Assert.Equal(5, tela.Split("Este campo é obrigatório").Length - 1);

            // "Outro" troca a raça por espécie, só das suas
            tela = s.C.Executar("pick Espécie = Outro");
            Assert.Contains("<Espécie>:   opções: Coelho | Hamster", tela);
            // O tamanho do pelo só aparece para a raça que tem dois
            s.C.Executar("pick Espécie = Gato");
            Assert.Contains("<Tamanho do pelo>:   opções: Pelo curto | Pelo longo", s.C.Executar("pick Raça = Persa"));
            Assert.DoesNotContain("Tamanho do pelo", s.C.Executar("pick Raça = Siamês"));

            s.C.Executar("fill Nome = Pipoca");
            s.C.Executar("fill Data de nascimento = 31022020");
            s.C.Executar("pick Alergia = Outra");
            s.C.Executar("pick Gênero = Fêmea");
            Assert.Contains("Data inválida", s.C.Executar("tap SALVAR"));
            s.C.Executar("fill Data de nascimento = 01022020");
            // "Outra" pede o texto: sem ele nada é salvo
            Assert.Contains("[Alergia] ", tela = s.C.Executar("tap SALVAR"));
            Assert.DoesNotContain("-- alerta --", tela);
            s.C.Executar("fill textAlergia = Pólen");
            Assert.Contains("Pet cadastrado com sucesso.", s.C.Executar("tap SALVAR"));
            Assert.Equal("Pólen", s.Usuario("cliente@example.com").Pet.Single(x => x.Nome == "Pipoca").Alergia);
        }

        [Fact]
        public void SemApiAsPaginasDePetsMostramOErro()
        {
            using var s = new Sessao();
            Task.Run(() => s.Api.StopAsync()).GetAwaiter().GetResult();
            Assert.Contains("Ops! Tente novamente.", s.C.Executar("item 4"));
            s.C.Executar("back");
            s.C.Executar("item 5");
            s.C.Executar("answer Cadastro do Pet");
            var tela = s.C.Executar("answer Cadastrar novo Pet");
            Assert.Contains("Ops! Tente novamente.", tela);
            Assert.DoesNotContain("SALVAR", tela);
        }
    }
}
