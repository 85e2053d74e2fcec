/*
 * Exercises the pet pages: listing and deleting pets, registering and editing them, and saving
 * their preferences, through phone commands run by Sessao. Each test starts logged in with the
 * rating popup closed and checks the result in the client's pets in the Api. The form tests cover
 * the required-field warnings and the pickers that change with other choices. The last test stops
 * the Api to see the pages' error state.
 */
using System;
using System.Linq;
using QuabeRio.Utils;
using Xunit;

namespace Tests
{
    public class PetsTests
    {
        /// <summary>O aparelho já com as credenciais salvas (entra sozinho) e sem o popup de avaliação.</summary>
        static Sessao Nova()
        {
            var s = new Sessao("cliente@example.com");
            // The seeded rating popup may cover the menu. "back" closes it so every test starts
            // from the menu.
            if (s.Celular.Tela().Contains("-- popup --")) s.Executar("back");
            return s;
        }

        /// <summary>
        /// "hold 2 Deletar" long-presses the second pet and picks Deletar. NÃO keeps the pet, SIM
        /// removes it, and deleting every pet ends on the empty-list message.
        /// </summary>
        [Fact]
        public void MeusPetsListaEDeletaAteOQuadroVazio()
        {
            using var s = Nova();
            var tela = s.Executar("item 4");
            Assert.Contains("1. Nome: Rex - Raça: Labrador", tela);
            Assert.Contains("2. Nome: Mimi - Raça: Persa", tela);

            Assert.Contains("Deseja deletar este PET?", s.Executar("hold 2 Deletar"));
            Assert.Contains("Mimi", s.Executar("answer NÃO"));
            s.Executar("hold 2 Deletar");
            tela = s.Executar("answer SIM");
            Assert.DoesNotContain("Mimi", tela);
            s.Executar("hold 1 Deletar");
            Assert.Contains("Não há Pets cadastrados.", s.Executar("answer SIM"));
            // The deletions reached the Api, not just the screen.
            Assert.Empty(s.Cliente.Pet);

            // O menu sabe que não há mais pets: "Serviços" pede um antes e abre o cadastro sobre a lista vazia
            s.Executar("back");
            // With no pets, Serviços asks for one first.
            Assert.Contains("Antes de continuar, fala pra gente sobre seu(s) filhote(s)?", s.Executar("item 1"));
            Assert.Contains("== Cadastrar PET ==", s.Executar("answer SIM"));
            Assert.Contains("Não há Pets cadastrados.", s.Executar("back"));
        }

        [Fact]
        public void CadastrarNovoPetSalvaNaApiEVoltaAoMenu()
        {
            using var s = Nova();
            // Item 5 opens a choice sheet. Picking Cadastro do Pet leads to a second sheet, where
            // Cadastrar novo Pet opens the form.
            s.Executar("item 5", "answer Cadastro do Pet");
            Assert.Contains("== Cadastrar PET ==", s.Executar("answer Cadastrar novo Pet"));
            s.Executar("pick Espécie = Cão", "pick Raça = Shih Tzu", "pick Tamanho do pelo = Pelo longo", "fill Nome = Bolinha",
                "fill Data de nascimento = 10102022", "pick Alergia = Nenhuma", "pick Gênero = Macho", "tap Meu PET é agressivo");
            Assert.Contains("Pet cadastrado com sucesso.", s.Executar("tap SALVAR"));
            Assert.Contains("== Menu ==", s.Executar("answer OK"));

            var pet = s.Cliente.Pet.Single(x => x.Nome == "Bolinha");
            // Gender M comes from Macho and Agressivo 1 from the ticked box. The birth date is
            // read as day, month and year from 10102022.
            Assert.Equal((TipoPet.Cao, "M", 5, 2, "Nenhuma", 1, new DateTime(2022, 10, 10)),
                (pet.TipoPet, pet.Genero, pet.RacaId, pet.Enquadramento, pet.Alergia, pet.Agressivo, pet.DataNascimento));
            Assert.Contains("3. Nome: Bolinha - Raça: Shih Tzu", s.Executar("item 4"));
        }

        [Fact]
        public void EditarPetPreencheOFormularioTravaEspecieERacaESalva()
        {
            using var s = Nova();
            s.Executar("item 5", "answer Cadastro do Pet", "answer Editar meu Pet");
            var tela = s.Executar("item 2");
            Assert.Contains("== Editar o PET ==", tela);
            // When editing, species and breed come filled in but disabled. The other fields show
            // the pet's stored values.
            Assert.Contains("<Espécie>: Gato  opções: Gato | Cão | Outro  desabilitado", tela);
            Assert.Contains("<Raça>: Persa  opções: Siamês | Persa | Sem raça definida  desabilitado", tela);
            Assert.Contains("[Nome] Mimi", tela);
            Assert.Contains("[Data de nascimento] 15/08/2021", tela);
            Assert.Contains("<Alergia>: Shampoo", tela);
            Assert.Contains("<Fêmea>: Fêmea", tela);
            // The edit form for this pet shows no coat-length picker.
            Assert.DoesNotContain("Tamanho do pelo", tela);
            // Picking a disabled selector only answers with that message and changes nothing.
            Assert.Contains("seletor desabilitado", s.Executar("pick Espécie = Cão"));

            s.Executar("fill Nome = Mimosa", "pick Alergia = Outra", "fill textAlergia = Pólen");
            Assert.Contains("Dados atualizados com sucesso.", s.Executar("tap SALVAR"));
            s.Executar("answer OK");

            var pet = s.Cliente.Pet.Single(x => x.Id == 2);
            // Gender and Enquadramento keep their stored values. The Outra allergy is saved as the
            // typed text.
            Assert.Equal(("Mimosa", "Pólen", "F", 2), (pet.Nome, pet.Alergia, pet.Genero, pet.Enquadramento));
            // Uma alergia fora da lista volta como "Outra" com o seu texto
            s.Executar("item 5", "answer Cadastro do Pet", "answer Editar meu Pet");
            tela = s.Executar("item 2");
            // The stored text matches no list option, so the picker shows Outra and the text field
            // holds it.
            Assert.Contains("<Alergia>: Outra", tela);
            Assert.Contains("[Alergia] Pólen", tela);
        }

        [Fact]
        public void PreferenciasDeUmPetSemElasSaoSalvasEVoltamPreenchidas()
        {
            using var s = Nova();
            // Item 4 opens My Pets, and item 2 opens the preferences form for Mimi, who has none
            // yet.
            s.Executar("item 4");
            var tela = s.Executar("item 2");
            Assert.Contains("== Cadastrar Preferências ==", tela);
            Assert.Contains("opções: Neutro | Lavanda | Talco | Sem perfume", tela);
            Assert.Contains("[x] Escolher cor", tela);
            // The color swatches are listed as numbered items that can be chosen with "item".
            Assert.Contains("11. {#FFFFFF}", tela);

            // Item 3 chooses the third swatch, which appears under Cor selecionada.
            tela = s.Executar("item 3");
            Assert.Contains("Cor selecionada:" + Environment.NewLine + "      {#FFC000}", tela);
            s.Executar("pick pickerAcessorios = Colocar laços", "pick pickerPerfumes = Talco", "pick pickerBanho = Mensal", "pick pickerLocalBanho = Tanque",
                "pick pickerTosa = Semestral", "fill textObservacoes = Tem medo de secador");
            Assert.Contains("Preferências atualizadas.", s.Executar("tap SALVAR"));
            Assert.Contains("== Menu ==", s.Executar("answer OK"));

            s.Executar("item 4");
            tela = s.Executar("item 2");
            // The unlabeled pickers render as "<>:" followed by the saved choice.
            foreach (var t in new[] { "<>: Colocar laços", "<>: Talco", "<>: Mensal", "<>: Tanque", "<>: Semestral", "[] Tem medo de secador", "{#FFC000}" })
                Assert.Contains(t, tela);
        }

        [Fact]
        public void SemPreferenciaDeCorOPetVoltaComAFrase()
        {
            using var s = Nova();
            s.Executar("item 4");
            // Rex's preferences already hold a color.
            Assert.Contains("{#01AFF0}", s.Executar("item 1"));
            // Tapping Escolher cor switches to no preference and hides the swatches.
            var tela = s.Executar("tap Escolher cor");
            Assert.Contains("Não tenho preferência.", tela);
            Assert.DoesNotContain("{#FF99FF}", tela);
            s.Executar("tap SALVAR", "answer OK");
            // The no-preference choice is stored as the text "Sem preferência".
            Assert.Equal("Sem preferência", s.Cliente.Pet[0].PreferenciaPet.CorAcessorio);

            s.Executar("item 4");
            tela = s.Executar("item 1");
            Assert.Contains("[ ] Escolher cor", tela);
            Assert.Contains("Não tenho preferência.", tela);
            Assert.Contains("<>: Colocar gravata", tela);
        }

        [Fact]
        public void CadastrarPetAvisosEEscolhasQueDependemDeOutras()
        {
            using var s = Nova();
            s.Executar("item 5", "answer Cadastro do Pet", "answer Cadastrar novo Pet");
            // Todos os obrigatórios avisam de uma vez (espécie, nome, data, raça, alergia)
            var tela = s.Executar("tap SALVAR");
            // The split counts the warnings: five required fields are flagged at once.
            Assert.Equal(5, tela.Split("Este campo é obrigatório").Length - 1);

            // "Outro" troca a raça por espécie, só das suas
            tela = s.Executar("pick Espécie = Outro");
            // With Outro, the species picker offers only that species' own options.
            Assert.Contains("<Espécie>:   opções: Coelho | Hamster", tela);
            // O tamanho do pelo só aparece para a raça que tem dois
            s.Executar("pick Espécie = Gato");
            // Persa shows the coat-length picker, and switching to Siamês removes it again.
            Assert.Contains("<Tamanho do pelo>:   opções: Pelo curto | Pelo longo", s.Executar("pick Raça = Persa"));
            Assert.DoesNotContain("Tamanho do pelo", s.Executar("pick Raça = Siamês"));

            // 31022020 is 31 February, so saving fails with Data inválida.
            s.Executar("fill Nome = Pipoca", "fill Data de nascimento = 31022020", "pick Alergia = Outra", "pick Gênero = Fêmea");
            Assert.Contains("Data inválida", s.Executar("tap SALVAR"));
            s.Executar("fill Data de nascimento = 01022020");
            // "Outra" pede o texto: sem ele nada é salvo
            Assert.Contains("[Alergia] ", tela = s.Executar("tap SALVAR"));
            Assert.DoesNotContain("-- alerta --", tela);
            s.Executar("fill textAlergia = Pólen");
            Assert.Contains("Pet cadastrado com sucesso.", s.Executar("tap SALVAR"));
            Assert.Equal("Pólen", s.Cliente.Pet.Single(x => x.Nome == "Pipoca").Alergia);
        }

        [Fact]
        public void NovoPetSemGeneroOuTamanhoDoPeloParaNosAvisos()
        {
            using var s = Nova();
            s.Executar("item 5", "answer Cadastro do Pet", "answer Cadastrar novo Pet", "pick Espécie = Cão", "pick Raça = Shih Tzu",
                "fill Nome = Bolinha", "fill Data de nascimento = 10102022", "pick Alergia = Nenhuma");
            var tela = s.Executar("tap SALVAR");
            // Gender and the coat length of a two-coat breed are the two missing fields. The
            // generic error does not appear.
            Assert.Equal(2, tela.Split("Este campo é obrigatório").Length - 1);
            Assert.DoesNotContain("Ops! Tente novamente.", tela);
            Assert.Contains("Pet cadastrado com sucesso.", s.Executar("pick Gênero = Macho", "pick Tamanho do pelo = Pelo curto", "tap SALVAR"));
        }

        [Fact]
        public void SemApiAsPaginasDePetsMostramOErro()
        {
            using var s = Nova();
            // After Parar the pet pages can't load, so they show the error and the form has no
            // SALVAR.
            s.Parar();
            Assert.Contains("Ops! Tente novamente.", s.Executar("item 4"));
            s.Executar("back", "item 5", "answer Cadastro do Pet");
            var tela = s.Executar("answer Cadastrar novo Pet");
            Assert.Contains("Ops! Tente novamente.", tela);
            Assert.DoesNotContain("SALVAR", tela);
        }
    }
}
