// Stands in for the phone: starts the real App on the platform stand-in and takes the user's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Api;
using Jarvis.Connections.Http;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Aparelho
{
    /// <summary>O celular: o aplicativo real, sua tela em texto e os comandos do usuário.</summary>
    public partial class Celular : IDisposable
    {
        readonly Laco laco = new Laco();
        readonly Dialogos dialogos = new Dialogos();
        readonly Popups popups;
        readonly IPopupNavigation popupsAntes;
        readonly string urlAntes = Environment.GetEnvironmentVariable("API_URL");
        readonly WebApplication api;
        readonly HashSet<NavigationPage> navegacoes = new HashSet<NavigationPage>();
        readonly HashSet<ScrollView> rolagens = new HashSet<ScrollView>();
        Application app;
        List<Page> mostradas = new List<Page>();
        bool sincronizando, deNovo, dormindo;

        static List<(FieldInfo, object)> estaticos;

        public Celular(string dadosArquivo = null, string apiUrl = null)
        {
            estaticos ??= typeof(QuabeRio.App).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.Name.StartsWith("<"))
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsLiteral).Select(f => (f, f.GetValue(null))).ToList();
            Requisicoes.Observar();
            apiUrl ??= urlAntes;
            if (apiUrl == null)
            {
                api = Task.Run(() => Servidor.IniciarAsync()).GetAwaiter().GetResult();
                apiUrl = Servidor.Url(api);
            }
            Environment.SetEnvironmentVariable("API_URL", apiUrl);
            dadosArquivo ??= Environment.GetEnvironmentVariable("DEVICE_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".aparelho-dados.json");

            // The culture is fixed to pt-BR, whatever the host's settings are, so dates and
            // numbers on screen read the same on any machine.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            Device.PlatformServices = new Servicos(laco);
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Recursos());
            DependencyService.RegisterSingleton<IDeserializer>(new Propriedades(dadosArquivo));
            UserDialogs.Instance = dialogos;
            popups = new Popups(Sincronizar);
            popupsAntes = PopupNavigation.Instance;
            PopupNavigation.Instance = popups;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => dialogos.Abrir(new Dialogo
            {
                Tipo = "alerta", Titulo = a.Title, Mensagem = a.Message, Cancelar = a.Cancel,
                Botoes = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList(),
                Responder = r =>
                {
                    if (r == a.Accept) a.SetResult(true);
                    else if (r == a.Cancel) a.SetResult(false);
                    else return false;
                    return true;
                }
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName,
                (p, a) => dialogos.Abrir(Dialogos.Opcoes(a.Title, a.Cancel, a.Destruction, a.Buttons, a.SetResult)));

            laco.Rodar(() =>
            {
                app = new QuabeRio.App();
                Application.Current = app;
                app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Sincronizar(); };
                app.SendStart();
            }, Ocioso, Sincronizar);
        }

        /// <summary>Roda um comando e devolve a tela que fica.</summary>
        public string Executar(string comando)
        {
            string aviso = null;
            laco.Rodar(() => aviso = Comando(comando.Trim()), Ocioso, Sincronizar);
            return (aviso == null ? "" : aviso + Environment.NewLine) + Tela();
        }

        bool Ocioso() => laco.Vazio && Requisicoes.EmVoo == 0 && laco.Operacoes <= dialogos.Abertos.Count
            && (dialogos.Carregando == null || dialogos.Abertos.Count > 0);

        string Comando(string comando)
        {
            var partes = comando.Split(' ', 2);
            var verbo = partes[0].ToLowerInvariant();
            var resto = partes.Length > 1 ? partes[1].Trim() : "";
            if (app == null) return "o aplicativo não abriu";
            if (dormindo && verbo != "resume") return "o aplicativo está em segundo plano: use resume";
            if (dialogos.Abertos.Count > 0 && verbo != "answer" && verbo != "back" && verbo != "sleep")
                return "há um diálogo aberto: use answer <botão>";
            switch (verbo)
            {
                case "": return null;
                case "fill": return Preencher(resto);
                case "tap": return Tocar(resto);
                case "pick": return Escolher(resto);
                case "swipe": return Deslizar(resto);
                case "item": return Item(resto, null);
                case "hold": var h = resto.Split(' ', 2); return Item(h[0], h.Length > 1 ? h[1].Trim() : "");
                case "answer": return dialogos.Responder(resto) ? null : "nada encontrado: nenhum diálogo tem o botão " + resto;
                case "back": return Voltar();
                case "sleep": dormindo = true; app.SendSleep(); return null;
                case "resume": if (!dormindo) return "o aplicativo já está aberto"; dormindo = false; app.SendResume(); return null;
                default: return "comando desconhecido: " + comando;
            }
        }

        string Voltar()
        {
            if (dialogos.Abertos.Count > 0)
                return dialogos.Abertos[^1].Cancelar is string c && dialogos.Responder(c) ? null : "o diálogo não se fecha sem resposta";
            if (popups.PopupStack.Count > 0) { popups.PopAsync(); return null; }
            if (app.MainPage?.SendBackButtonPressed() == true) return null;
            // When nothing handles back, the app is put to sleep rather than closed, and only
            // resume wakes it.
            dormindo = true;
            app.SendSleep();
            return null;
        }

        /// <summary>As páginas na tela: a principal, as atuais dentro dela e os popups por cima.</summary>
        IEnumerable<Page> Visiveis()
        {
            for (var p = app?.MainPage; p != null; p = (p as IPageContainer<Page>)?.CurrentPage) yield return p;
            foreach (var p in popups.PopupStack) yield return p;
        }

        /// <summary>Dá o aparecimento e o desaparecimento às páginas que entraram e saíram da tela.</summary>
        void Sincronizar()
        {
            if (app == null) return;
            if (sincronizando) { deNovo = true; return; }
            sincronizando = true;
            try
            {
                do
                {
                    deNovo = false;
                    var atuais = Visiveis().ToList();
                    var saindo = mostradas.Where(p => !atuais.Contains(p)).Reverse().ToList();
                    var entrando = atuais.Where(p => !mostradas.Contains(p)).ToList();
                    mostradas = atuais;
                    foreach (var p in atuais)
                    {
                        // Xamarin.Forms sets IsPlatformEnabled once a platform renderer takes the
                        // page; with no renderer, it is set by hand on every visible page.
                        p.IsPlatformEnabled = true;
                        if (p is NavigationPage n && navegacoes.Add(n))
                        {
                            n.Pushed += (s, e) => Sincronizar();
                            n.Popped += (s, e) => Sincronizar();
                            n.PoppedToRoot += (s, e) => Sincronizar();
                        }
                    }
                    // With no renderer to raise them, Disappearing and Appearing come from
                    // comparing the visible pages before and after each step: leaving pages go
                    // first, topmost first, then the entering ones.
                    foreach (var p in saindo) p.SendDisappearing();
                    foreach (var p in entrando) { Rolagens(p); p.SendAppearing(); }
                } while (deNovo);
            }
            finally { sincronizando = false; }
        }

        /// <summary>Sem renderizador, a rolagem pedida termina na hora (ScrollToAsync espera o fim dela).</summary>
        void Rolagens(Element e)
        {
            if (e is ScrollView sv && rolagens.Add(sv)) sv.ScrollToRequested += (s, a) => ((IScrollViewController)s).SendScrollFinished();
            foreach (var f in Filhos(e).Where(f => f != null).ToList()) Rolagens(f);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Application.Current = null;
            UserDialogs.Instance = null;
            PopupNavigation.Instance = popupsAntes;
            HttpAdapter.Token = null;
            // Um aparelho novo começa com o estado estático do aplicativo como na carga (ex.: o carrinho).
            foreach (var (campo, valor) in estaticos)
            {
                var novo = valor;
                // A new process would rerun the static initializers; here a reference-type field
                // instead gets a fresh parameterless instance of the type it held at load. So a
                // field initialized with contents comes back empty, and one whose type lacks such
                // a constructor keeps the load-time object with whatever changed in it.
                if (valor != null && !(valor is string) && !valor.GetType().IsValueType)
                    try { novo = Activator.CreateInstance(valor.GetType()); } catch (MissingMethodException) { }
                campo.SetValue(null, novo);
            }
            if (api != null) Task.Run(async () => { await api.StopAsync(); await api.DisposeAsync(); }).GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("API_URL", urlAntes);
        }
    }
}
