using System;
using System.IO;
using System.Threading.Tasks;
using Api;
using Aparelho;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuabeRio.Models;
using QuabeRio.Utils;

namespace Tests
{
    /// <summary>Uma Api nova, cujos dados o teste vê, e o celular ligado a ela com um arquivo de dados próprio.</summary>
    sealed class Sessao : IDisposable
    {
        readonly WebApplication api = Task.Run(() => Servidor.IniciarAsync()).GetAwaiter().GetResult();
        public readonly string Arquivo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly Dados Dados;
        public Celular Celular { get; private set; }

        /// <param name="email">Com ele, as credenciais salvas (com a <paramref name="senha"/>): o aplicativo entra sozinho.</param>
        /// <param name="preparar">Roda nos dados da Api antes de o celular ligar.</param>
        public Sessao(string email = null, Action<Dados> preparar = null, string senha = "segredo1")
        {
            Dados = api.Services.GetRequiredService<Dados>();
            if (email != null) File.WriteAllText(Arquivo, JsonConvert.SerializeObject(new { Email = email, Senha = Validar.SHA1Encode(senha) }));
            preparar?.Invoke(Dados);
            Celular = new Celular(Arquivo, Servidor.Url(api));
        }

        /// <summary>A cliente dos dados iniciais (cliente@example.com).</summary>
        public Usuario Cliente => Dados.Usuario(1);

        /// <summary>Roda os comandos em ordem e devolve a última tela.</summary>
        public string Executar(params string[] comandos)
        {
            string tela = null;
            foreach (var c in comandos) tela = Celular.Executar(c);
            return tela;
        }

        /// <summary>Entra pela página de Login (vinda da introdução, se é nela que está) e devolve a tela.</summary>
        public string Entrar(string email)
        {
            if (Celular.Tela().Contains("Introducao01")) Celular.Executar("tap ENTRAR");
            return Executar("fill e-mail = " + email, "fill senha = segredo1", "tap ENTRAR");
        }

        /// <summary>Fecha o aplicativo e o abre de novo, com o mesmo arquivo e a mesma Api; devolve a primeira tela.</summary>
        public string Reiniciar()
        {
            Celular.Dispose();
            Celular = new Celular(Arquivo, Servidor.Url(api));
            return Celular.Tela();
        }

        /// <summary>Tira a Api do ar.</summary>
        public void Parar() => Task.Run(() => api.StopAsync()).GetAwaiter().GetResult();

        public void Dispose()
        {
            Celular.Dispose();
            Task.Run(async () => { await api.StopAsync(); await api.DisposeAsync(); }).GetAwaiter().GetResult();
            File.Delete(Arquivo);
        }
    }
}
