/*
 * Checks what the app shows when it starts. Without saved credentials it opens the introduction
 * screens, which can be swiped and lead to the login page. With credentials saved by Sessao it
 * skips both and opens on the orders menu.
 */
using Xunit;

namespace Tests
{
    public class InicioTests
    {
        [Fact]
        public void PrimeiroInicioMostraIntroducaoEEntrarAbreLogin()
        {
            using var s = new Sessao();
            var tela = s.Celular.Tela();
            Assert.Contains("Introducao01", tela);
            Assert.Contains("(ENTRAR)", tela);

            // Tapping ENTRAR on the first introduction screen goes straight to the login form,
            // which also offers account creation.
            tela = s.Executar("tap ENTRAR");
            Assert.Contains("[e-mail]", tela);
            Assert.Contains("[senha]", tela);
            Assert.Contains("Criar minha conta", tela);
        }

        [Fact]
        public void DeslizarPassaAsTelasDaIntroducaoAteAUltima()
        {
            using var s = new Sessao();
            Assert.Contains("Introducao02", s.Executar("swipe left"));
            Assert.Contains("Introducao03", s.Executar("swipe left"));
            // Two more swipes from the third screen end on the screen with the closing message.
            // The later swipe right shows that the third screen is the one before it.
            Assert.Contains("Tudo pronto! Cuidamos do seu filhote com carinho.", s.Executar("swipe left", "swipe left"));
            Assert.Contains("Introducao03", s.Executar("swipe right"));
            Assert.Contains("[e-mail]", s.Executar("tap ENTRAR"));
        }

        [Fact]
        public void InicioComCredenciaisSalvasEntraSemIntroducaoNemLogin()
        {
            // With an e-mail, Sessao writes saved credentials before the phone starts.
            using var s = new Sessao("cliente@example.com");
            var tela = s.Celular.Tela();
            Assert.DoesNotContain("Introducao01", tela);
            Assert.DoesNotContain("[senha]", tela);
            Assert.Contains("Meus Pedidos", tela);
        }
    }
}
