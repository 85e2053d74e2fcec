using System.IO;
using Aparelho;
using Newtonsoft.Json;
using QuabeRio.Utils;
using Xunit;

namespace Tests
{
    public class InicioTests
    {
        [Fact]
        public void PrimeiroInicioMostraIntroducaoEEntrarAbreLogin()
        {
            var dados = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                using var celular = new Celular(dados);
                var tela = celular.Tela();
                Assert.Contains("Introducao01", tela);
                Assert.Contains("(ENTRAR)", tela);

                tela = celular.Executar("tap ENTRAR");
                Assert.Contains("[e-mail]", tela);
                Assert.Contains("[senha]", tela);
                Assert.Contains("Criar minha conta", tela);
            }
            finally { File.Delete(dados); }
        }

        [Fact]
        public void InicioComCredenciaisSalvasEntraSemIntroducaoNemLogin()
        {
            var dados = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(dados, JsonConvert.SerializeObject(new { Email = "cliente@example.com", Senha = Validar.SHA1Encode("segredo1") }));
            try
            {
                using var celular = new Celular(dados);
                var tela = celular.Tela();
                Assert.DoesNotContain("Introducao01", tela);
                Assert.DoesNotContain("[senha]", tela);
                Assert.Contains("Meus Pedidos", tela);
            }
            finally { File.Delete(dados); }
        }
    }
}
