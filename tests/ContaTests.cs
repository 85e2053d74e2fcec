/*
 * These tests cover entry into the app and the client's account: login, saved credentials,
 * password reset, account creation, completing and editing the profile, logout, the store-version
 * prompt and resuming. Each Sessao drives the device against the Api. Tests check screen text, the
 * Dados, the credentials file at s.Arquivo and the static HttpAdapter.Token. Reiniciar restarts
 * the app over the same file, which is how automatic login is exercised. Shared static state such
 * as Console.Out and CrossLatestVersion.Current is restored in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Jarvis.Connections.Http;
using Plugin.LatestVersion;
using QuabeRio.Utils;
using Xunit;

namespace Tests
{
    /// <summary>Entrar no aplicativo e a conta do cliente, pelo aparelho contra a Api.</summary>
    public class ContaTests
    {
        [Fact]
        public void Introducao_EntrarAbreOLoginNoLugarDela()
        {
            using var s = new Sessao();
            // A session with no saved credentials opens on the introduction page.
            Assert.Contains("== Introdução ==", s.Celular.Tela());
            Assert.Contains("== Login ==", s.Executar("tap ENTRAR"));
            // Back from Login sends the app to the background, so the introduction no longer sits
            // beneath it.
            Assert.Contains("(aplicativo em segundo plano)", s.Executar("back"));
        }

        [Fact]
        public void Login_ClienteChegaAoMenuSalvaAsCredenciaisELimpaAPilha()
        {
            using var s = new Sessao();
            s.Entrar("cliente@example.com");
            Assert.Contains("Meus Pedidos", s.Executar("back"));
            // The file keeps the SHA1 hash as a quoted value, never the plain password.
            Assert.Contains("\"" + Validar.SHA1Encode("segredo1") + "\"", File.ReadAllText(s.Arquivo));
            Assert.Contains("cliente@example.com", File.ReadAllText(s.Arquivo));
            // Back again leaves the app, so no login page remains under the menu.
            Assert.Contains("(aplicativo em segundo plano)", s.Executar("back"));
        }

        [Fact]
        public void Login_EmailInvalidoSenhaVaziaECredenciaisErradasDaoSeusAlertas()
        {
            using var s = new Sessao();
            Assert.Contains("Informe um e-mail válido", s.Executar("tap ENTRAR", "fill e-mail = cliente", "tap ENTRAR"));
            Assert.Contains("Informe uma senha.", s.Executar("answer OK", "fill e-mail = cliente@example.com", "tap ENTRAR"));
            Assert.Contains("Usuário ou senha inválidos", s.Executar("answer OK", "fill senha = errada1", "tap ENTRAR"));
            Assert.Contains("== Login ==", s.Executar("answer OK"));
        }

        [Fact]
        public void Login_ParceiroVaiAoTermoEnquantoNaoOAceitaDepoisAoSeuMenu()
        {
            using var s = new Sessao();
            Assert.Contains("== Termo de Parceria ==", s.Entrar("parceiro@example.com"));
            // Deleting the saved credentials stops the restart from logging the partner in on its
            // own before the term is marked as accepted.
            File.Delete(s.Arquivo);
            s.Dados.Usuarios.Single(u => u.Email == "parceiro@example.com").TermoAceito = true;
            s.Reiniciar();
            Assert.Contains("Atendimentos previstos", s.Entrar("parceiro@example.com"));
        }

        [Fact]
        public void Login_LinksAbremEsqueciMinhaSenhaECriarMinhaConta()
        {
            using var s = new Sessao();
            Assert.Contains("== Esqueci minha senha ==", s.Executar("tap ENTRAR", "tap Esqueci minha senha"));
            Assert.Contains("== Informações do usuário ==", s.Executar("back", "tap Criar minha conta"));
        }

        [Fact]
        public void LoginAutomatico_OProximoInicioEntraComAsCredenciaisSalvas()
        {
            using var s = new Sessao();
            s.Entrar("novo@example.com");
            // The restart returns its first screen, which must already be the client menu.
            Assert.Contains("Meus Pedidos", s.Reiniciar());
            Assert.NotNull(HttpAdapter.Token);
        }

        [Fact]
        public void LoginAutomatico_CredenciaisRecusadasAbremOLogin()
        {
            // The session starts with a saved password the Api rejects, so automatic login fails
            // and leaves no token.
            using var s = new Sessao("cliente@example.com", senha: "outra123");
            Assert.Contains("== Login ==", s.Celular.Tela());
            Assert.Null(HttpAdapter.Token);
        }

        [Fact]
        public void EsqueciMinhaSenha_EmailConhecidoRecebeNovaSenhaQueEntra()
        {
            using var s = new Sessao();
            var saida = new StringWriter();
            var antes = Console.Out;
            // The new password is only written to the console, so output is captured here; finally
            // restores the previous writer.
            Console.SetOut(saida);
            string tela;
            try { tela = s.Executar("tap ENTRAR", "tap Esqueci minha senha", "fill E-mail = cliente@example.com", "tap ENVIAR"); }
            finally { Console.SetOut(antes); }
            Assert.Contains("Sua nova senha foi enviada para o e-mail informado.", tela);
            Assert.Contains("== Login ==", s.Executar("answer OK"));
            // Group 1 holds the text after the fixed phrase up to the first whitespace.
            var senha = Regex.Match(saida.ToString(), "nova senha de acesso é: (\\S+)").Groups[1].Value;
            // Once reset, the old password no longer logs in.
            Assert.Contains("Usuário ou senha inválidos", s.Executar("fill e-mail = cliente@example.com", "fill senha = segredo1", "tap ENTRAR"));
            Assert.Contains("Meus Pedidos", s.Executar("answer OK", "fill senha = " + senha, "tap ENTRAR"));
        }

        [Fact]
        public void EsqueciMinhaSenha_EmailInvalidoEEmailDesconhecido()
        {
            using var s = new Sessao();
            Assert.Contains("Informe um e-mail válido", s.Executar("tap ENTRAR", "tap Esqueci minha senha", "fill E-mail = cliente", "tap ENVIAR"));
            var tela = s.Executar("answer OK", "fill E-mail = ninguem@example.com", "tap ENVIAR");
            Assert.Contains("Não foi encontranda nenhuma conta com este e-mail", tela);
            Assert.Contains("== Esqueci minha senha ==", s.Executar("answer OK"));
        }

        /// <summary>
        /// Fills every sign-up field with fixed data; only the e-mail and the CEP vary between
        /// tests.
        /// </summary>
        string[] FormularioConta(string email, string cep) => new[] { "tap ENTRAR", "tap Criar minha conta", "fill Nome = Ana", "fill E-mail = " + email,
            "fill CEP = " + cep, "fill Telefone = 21977776666", "fill Senha = segredo2", "fill Confirmar senha = segredo2", "tap CRIAR CONTA" };

        [Fact]
        public void CriarConta_CadastroConcluidoEntraSozinho()
        {
            using var s = new Sessao();
            // Submitting the form leads to the terms page before the account exists.
            Assert.Contains("== Termos de Uso ==", s.Executar(FormularioConta("ana@example.com", "20040020")));
            var tela = s.Executar("tap Eu concordo", "tap CONCLUIR");
            Assert.Contains("== Cadastro concluído ==", tela);
            // With an attended CEP the completion page has no alert.
            Assert.DoesNotContain("-- alerta --", tela);
            Assert.Contains("Meus Pedidos", s.Executar("tap OK"));
            Assert.Contains(Validar.SHA1Encode("segredo2"), File.ReadAllText(s.Arquivo));
            Assert.Contains("(aplicativo em segundo plano)", s.Executar("back"));
        }

        [Fact]
        public void CriarConta_CamposObrigatoriosEmailTamanhoEConfirmacaoDaSenha()
        {
            using var s = new Sessao();
            var tela = s.Executar("tap ENTRAR", "tap Criar minha conta", "tap CRIAR CONTA");
            // Five fields report as required on an empty submit.
            Assert.Equal(5, Regex.Matches(tela, "Este campo é obrigatório").Count);
            tela = s.Executar("fill Nome = Ana", "fill E-mail = ana", "fill CEP = 20040020", "fill Senha = 12345", "fill Confirmar senha = 54321", "tap CRIAR CONTA");
            Assert.Contains("E-mail inválido", tela);
            Assert.Contains("A senha deve ter pelo menos 6 caracteres", s.Executar("fill E-mail = ana@example.com", "tap CRIAR CONTA"));
            tela = s.Executar("fill Senha = 123456", "tap CRIAR CONTA");
            // Mismatched passwords flag both the password and the confirmation field.
            Assert.Equal(2, Regex.Matches(tela, "As senhas não conferem").Count);
            Assert.Contains("== Termos de Uso ==", s.Executar("fill Senha = 54321a", "fill Confirmar senha = 54321a", "tap CRIAR CONTA"));
        }

        [Fact]
        public void CriarConta_TermoNaoMarcadoEmailExistenteECepNaoAtendido()
        {
            using var s = new Sessao();
            // CONCLUIR without agreeing is refused first; the duplicate e-mail only surfaces after
            // the terms are accepted.
            Assert.Contains("Por favor, leia e aceite os Termos de Uso.", s.Executar(FormularioConta("novo@example.com", "01310100").Append("tap CONCLUIR").ToArray()));
            Assert.Contains("E-mail já cadastrado.", s.Executar("answer OK", "tap Eu concordo", "tap CONCLUIR"));
            // VOLTAR returns to the filled form, where only the e-mail changes. The unattended CEP
            // still completes the account, with a warning.
            var tela = s.Executar("answer OK", "tap VOLTAR", "fill E-mail = ana@example.com", "tap CRIAR CONTA", "tap CONCLUIR");
            Assert.Contains("== Cadastro concluído ==", tela);
            Assert.Contains("Em seu CEP ainda não tem atendimento", tela);
            Assert.Contains("Meus Pedidos", s.Executar("answer OK", "tap OK"));
        }

        [Fact]
        public void CriarConta_SemAApiMostraOQuadroDeErro()
        {
            using var s = new Sessao();
            // With the Api stopped, the sign-up page cannot load and shows the error frame instead
            // of the form.
            s.Parar();
            var tela = s.Executar("tap ENTRAR", "tap Criar minha conta");
            Assert.Contains("Ops! Tente novamente.", tela);
            Assert.DoesNotContain("(CRIAR CONTA)", tela);
        }

        /// <summary>
        /// A user with an incomplete registration picks menu item 5 and answers SIM to open the
        /// profile completion form.
        /// </summary>
        string[] AbrirContinuarCadastro() => new[] { "tap ENTRAR", "fill e-mail = novo@example.com", "fill senha = segredo1", "tap ENTRAR", "item 5", "answer SIM" };

        [Fact]
        public void ContinuarCadastro_ComPetSalvaRecarregaEOMenuSabe()
        {
            using var s = new Sessao();
            // The street comes from the CEP already stored for this user.
            Assert.Contains("[Rua] Avenida Rio Branco", s.Executar(AbrirContinuarCadastro()));
            var tela = s.Executar("fill Data de nascimento = 28022000", "fill Celular = 21999998888", "tap Cadastrar PET", "pick Espécie = Cão",
                "fill textNomePet = Bob", "fill textDataNascimentoPet = 01012020", "pick Raça = Shih Tzu", "pick Tamanho do pelo = Pelo longo",
                "pick Cor da pelagem = Preto", "pick Peso = Até 5 kg", "pick Alergia = Outra", "fill textAlergia = Pólen", "tap FINALIZAR CADASTRO");
            Assert.Contains("Cadastro concluído com sucesso.", tela);
            Assert.Contains("Opções", s.Executar("answer OK", "item 5"));
            var novo = s.Dados.Usuarios.Single(u => u.Email == "novo@example.com");
            // The phone is stored formatted, and the house number becomes SN when none is given.
            Assert.Equal((1, "(21) 9 9999 8888", "SN"), (novo.CadastroConcluido, novo.Telefone, novo.NumeroCasa));
            var pet = Assert.Single(novo.Pet);
            // The pet is saved with the chosen breed and the typed allergy; the test expects
            // Enquadramento 2 for these choices.
            Assert.Equal(("Bob", "Shih Tzu", 2, "Pólen", TipoPet.Cao), (pet.Nome, pet.RacaNome, pet.Enquadramento, pet.Alergia, pet.TipoPet));
        }

        [Fact]
        public void ContinuarCadastro_CepDesconhecidoEDadosObrigatorios()
        {
            using var s = new Sessao();
            var tela = s.Executar(AbrirContinuarCadastro().Append("fill CEP = 99999999").ToArray());
            Assert.Contains("CEP não encontrado", tela);
            // A 7-digit CEP leaves two required fields unfilled.
            tela = s.Executar("answer OK", "fill CEP = 2004002", "tap FINALIZAR CADASTRO");
            Assert.Equal(2, Regex.Matches(tela, "Este campo é obrigatório").Count);
            // 31/02/2000 is not a real date, so the birth date is rejected.
            Assert.Contains("Data inválida", s.Executar("fill Data de nascimento = 31022000", "fill Celular = 21999998888", "tap FINALIZAR CADASTRO"));
            tela = s.Executar("fill Data de nascimento = 28022000", "tap FINALIZAR CADASTRO");
            // With a valid birth date, four required fields are still missing.
            Assert.Equal(4, Regex.Matches(tela, "Este campo é obrigatório").Count);
            tela = s.Executar("fill CEP = 20040020", "tap Cadastrar PET", "tap FINALIZAR CADASTRO");
            // Opening the pet form adds its own required fields, bringing the count to seven.
            Assert.Equal(7, Regex.Matches(tela, "Este campo é obrigatório").Count);
            Assert.Contains("[Nome] Novo Cliente", tela);
        }

        [Fact]
        public void ContinuarCadastro_CepNaoAtendidoAvisaESalva()
        {
            using var s = new Sessao();
            var tela = s.Executar(AbrirContinuarCadastro().Concat(new[] { "fill CEP = 01310100", "fill Data de nascimento = 28022000", "fill Celular = 21999998888", "tap FINALIZAR CADASTRO" }).ToArray());
            Assert.Contains("Cadastro concluído, porém em seu CEP ainda não tem atendimento.", tela);
            // Completion with an unattended CEP still saves and returns to the menu.
            Assert.Contains("Meus Pedidos", s.Executar("answer OK"));
        }

        /// <summary>
        /// back opens the menu, item 5 the options, and the answer picks Meu cadastro.
        /// </summary>
        string[] AbrirMeuCadastro() => new[] { "back", "item 5", "answer Meu cadastro" };

        [Fact]
        public void InformacoesPessoais_SalvaENovaSenhaEntraNoProximoInicio()
        {
            using var s = new Sessao();
            s.Entrar("cliente@example.com");
            var tela = s.Executar(AbrirMeuCadastro().Concat(new[] { "fill Telefone = 21988887777", "fill CEP = 01310100" }).ToArray());
            Assert.Contains("[Rua] Avenida Paulista", tela);
            // Changing the CEP clears the house number.
            Assert.Contains("[nº] \n", tela.Replace("\r", ""));
            tela = s.Executar("fill nº = 55", "tap Alterar senha", "fill Nova senha = novasenha", "fill Confirmar nova senha = novasenha", "tap SALVAR");
            Assert.Contains("Informações alteradas com sucesso.", tela);
            var cliente = s.Cliente;
            // The new CEP is stored formatted, and CompraPermitida drops to 0 for it.
            Assert.Equal(("21988887777", "01310-100", "Avenida Paulista", "55", 0), (cliente.Telefone, cliente.Cep, cliente.Rua, cliente.NumeroCasa, cliente.CompraPermitida));
            Assert.Contains(Validar.SHA1Encode("novasenha"), File.ReadAllText(s.Arquivo));
            // After a restart, automatic login works with the new password.
            Assert.Contains("Meus Pedidos", s.Reiniciar());
        }

        [Fact]
        public void InformacoesPessoais_CamposObrigatoriosCepESenha()
        {
            using var s = new Sessao();
            s.Entrar("cliente@example.com");
            Assert.Contains("Informe o seu telefone.", s.Executar(AbrirMeuCadastro().Concat(new[] { "fill Telefone = ", "tap SALVAR" }).ToArray()));
            Assert.Contains("Informe o seu CEP.", s.Executar("answer OK", "fill Telefone = 21988887777", "fill CEP = ", "tap SALVAR"));
            // The 7-digit CEP fills no address, so the next missing field reported is the street.
            Assert.Contains("Informe a sua rua.", s.Executar("answer OK", "fill CEP = 0131010", "tap SALVAR"));
            Assert.Contains("Informe o seu bairro.", s.Executar("answer OK", "fill Rua = Rua A", "tap SALVAR"));
            Assert.Contains("Informe a sua cidade.", s.Executar("answer OK", "fill Bairro = B", "tap SALVAR"));
            Assert.Contains("Informe o seu estado.", s.Executar("answer OK", "fill Cidade = C", "tap SALVAR"));
            var tela = s.Executar("answer OK", "fill UF = RJ", "tap SALVAR");
            // With every address field filled, the still-incomplete CEP is reported without a
            // final period.
            Assert.Contains("Informe o seu CEP\n", tela.Replace("\r", ""));
            Assert.Contains("CEP não encontrado", s.Executar("answer OK", "fill CEP = 99999999"));
            // Typing 12- leaves the field at 12, so the trailing character is not kept.
            Assert.Contains("[nº] 12\n", s.Executar("answer OK", "fill CEP = 20040020", "fill nº = 12", "fill nº = 12-").Replace("\r", ""));
            Assert.Contains("Informe a nova senha de acesso.", s.Executar("tap Alterar senha", "tap SALVAR"));
            Assert.Contains("A nova senha deve ter pelo menos 6 caracteres.", s.Executar("answer OK", "fill Nova senha = 12345", "tap SALVAR"));
            Assert.Contains("Confirme a nova senha de acesso.", s.Executar("answer OK", "fill Nova senha = 123456", "tap SALVAR"));
            Assert.Contains("As senhas não conferem.", s.Executar("answer OK", "fill Confirmar nova senha = 654321", "tap SALVAR"));
            // None of the refused saves changed the stored password hash.
            Assert.Contains(Validar.SHA1Encode("segredo1"), File.ReadAllText(s.Arquivo));
        }

        [Fact]
        public void Sair_LimpaAsCredenciaisMostraOLoginEOProximoInicioAIntroducao()
        {
            using var s = new Sessao();
            s.Entrar("cliente@example.com");
            // Menu item 9 logs out and shows Login.
            Assert.Contains("== Login ==", s.Executar("back", "item 9"));
            Assert.Contains("(aplicativo em segundo plano)", s.Executar("back"));
            // Logout leaves an empty JSON object in the credentials file.
            Assert.Equal("{}", File.ReadAllText(s.Arquivo));
            Assert.Contains("== Introdução ==", s.Reiniciar());
        }

        [Fact]
        public void Versao_NovaNaLojaPerguntaESimAbreALoja()
        {
            // A store version newer than the installed one triggers the prompt at startup.
            CrossLatestVersion.Current.StoreVersion = "1.1.0";
            try
            {
                using var s = new Sessao();
                Assert.Contains("Há uma nova versão disponível. Deseja fazer o download agora?", s.Celular.Tela());
                Assert.Contains("{loja de aplicativos aberta}", s.Executar("answer Sim"));
            }
            finally
            {
                // CrossLatestVersion.Current is shared static state, so both values are put back
                // even if an assertion fails.
                CrossLatestVersion.Current.StoreVersion = CrossLatestVersion.Current.InstalledVersion;
                CrossLatestVersion.Current.StoreOpened = false;
            }
        }

        [Fact]
        public void Versao_AInstaladaNaoPergunta()
        {
            using var s = new Sessao();
            Assert.DoesNotContain("nova versão", s.Celular.Tela());
        }

        [Fact]
        public void Retomar_SoSemCredenciaisDescartaOToken()
        {
            using var s = new Sessao();
            s.Entrar("cliente@example.com");
            // With saved credentials, a sleep and resume keep the token.
            s.Executar("back", "sleep", "resume");
            Assert.NotNull(HttpAdapter.Token);
            s.Executar("item 9");
            // Logging out alone keeps the token; it is only dropped on the next resume without
            // credentials.
            Assert.NotNull(HttpAdapter.Token);
            s.Executar("sleep", "resume");
            Assert.Null(HttpAdapter.Token);
        }
    }
}
