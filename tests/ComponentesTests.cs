/*
 * Tests pieces directly rather than through screens: UsuarioClient.Atualizar against a running
 * Api, the EntryBehavior masks on real Entry controls, LinkLabel's tap flash and
 * ListViewAlternatingRowProcessor's row colors. xUnit builds a new instance per test, so the
 * constructor installs the minimal Plataforma before each one, as the Xamarin.Forms controls here
 * need Device.PlatformServices. The Api tests share the static ApiHelper.ApiClient, which Entrar
 * replaces each time and whose Authorization header each test sets or leaves out; the assembly
 * turns off parallel tests, so no two tests touch that static at once.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Api;
using Microsoft.AspNetCore.Builder;
using QuabeRio.Client;
using QuabeRio.Components;
using QuabeRio.Models;
using QuabeRio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static QuabeRio.Components.EntryBehavior;

namespace Tests
{
    /// <summary>As partes que nenhuma tela cobre: o cliente do usuário, a máscara das entradas, o link e as linhas alternadas.</summary>
    public class ComponentesTests
    {
        public ComponentesTests() => Device.PlatformServices = new Plataforma();

        // ---- UsuarioClient.Atualizar pelo ApiHelper.ApiClient, contra a Api ----

        /// <summary>Aponta o ApiHelper.ApiClient para a Api e entra como o cliente (o token fica com quem chama).</summary>
        static async Task<LoginResponse> Entrar(WebApplication api)
        {
            // Replaces the shared static client so every later call in the test goes to this Api
            // instance; no token is set here, which lets the second test call without one.
            ApiHelper.ApiClient = new HttpClient { BaseAddress = new Uri(Servidor.Url(api)) };
            // The password is sent as its Validar.SHA1Encode hash, not in plain text.
            var resposta = await ApiHelper.ApiClient.PostAsJsonAsync("/api/usuarios/login",
                new LoginRequest { username = "cliente@example.com", password = Validar.SHA1Encode("segredo1") });
            return await resposta.Content.ReadAsAsync<LoginResponse>();
        }

        static async Task<string> NomeNaApi(int id)
        {
            // Reads through the same shared client, so it carries whatever Authorization header
            // the test has set.
            var lido = await ApiHelper.ApiClient.GetAsync(Constantes.GET_USUARIO(id));
            return (await lido.Content.ReadAsAsync<Usuario>()).Nome;
        }

        [Fact]
        public async Task AtualizarGravaAAlteracaoNaApi()
        {
            await using var api = await Servidor.IniciarAsync();
            var login = await Entrar(api);
            // Atualizar has no token of its own; it sends whatever the shared client carries.
            ApiHelper.ApiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.token);
            login.usuario.Nome = "Cliente Renomeado";

            Assert.True(await new UsuarioClient().Atualizar(login.usuario));
            Assert.Equal("Cliente Renomeado", await NomeNaApi(login.usuario.Id));
        }

        [Fact]
        public async Task AtualizarDaFalsoNoStatusDeErroENaRespostaFalsa()
        {
            await using var api = await Servidor.IniciarAsync();
            var login = await Entrar(api);
            // Sem token: 401 dá falso, e nada se grava
            login.usuario.Nome = "Sem Token";
            // Without the header the Api answers 401, and Atualizar turns that into false.
            Assert.False(await new UsuarioClient().Atualizar(login.usuario));

            // Com token, um usuário que a Api não tem: 200 com corpo false
            ApiHelper.ApiClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.token);
            Assert.False(await new UsuarioClient().Atualizar(new Usuario { Id = 999, Nome = "Ninguém" }));
            // Confirms the rename sent without a token was not stored.
            Assert.NotEqual("Sem Token", await NomeNaApi(login.usuario.Id));
        }

        // ---- EntryBehavior num Entry real ----

        static Entry Campo(KeyboardType tipo, int maximo = 0)
        {
            var entry = new Entry();
            entry.Behaviors.Add(new EntryBehavior { Type = tipo, MaxLength = maximo });
            return entry;
        }

        /// <summary>Digita tecla por tecla, como o teclado: cada tecla acrescenta um caractere ao texto atual.</summary>
        static string Digitar(Entry entry, string teclas)
        {
            // Each += fires the behavior, which may rewrite or clear the text; the next key is
            // appended to that result, and appending to null starts over from that single key.
            foreach (var c in teclas) entry.Text += c;
            return entry.Text;
        }

        [Fact]
        public void TelefoneGanhaDDDEntreParentesesERecusaSeparadorEExcesso()
        {
            var entry = Campo(KeyboardType.Telephone);
            // Two digits stay as typed; the third wraps the first two in parentheses as the area
            // code.
            Assert.Equal("11", Digitar(entry, "11"));
            Assert.Equal("(11)9", Digitar(entry, "9"));
            Assert.Equal("(11)912345678", Digitar(entry, "12345678"));
            // A digit past the eleventh is refused and the text stays.
            Assert.Equal("(11)912345678", Digitar(entry, "9"));
            // The dot is refused, leaving the digits typed so far.
            Assert.Equal("(11)91", Digitar(Campo(KeyboardType.Telephone), "1191."));
            // Doze dígitos de uma vez não caem em faixa nenhuma e ficam como vieram
            entry = Campo(KeyboardType.Telephone);
            entry.Text = "119123456789";
            Assert.Equal("119123456789", entry.Text);
        }

        [Fact]
        public void DataMontaDiaMesEAno()
        {
            // Slashes go in after day and month: 25, 12 and 2020 give 25/12/2020.
            Assert.Equal("25/12/2020", Digitar(Campo(KeyboardType.Date), "25122020"));
        }

        [Fact]
        public void DataLimpaOuVoltaNasFaixasInvalidas()
        {
            // A day cannot start with 4, so the field is cleared to null.
            Assert.Null(Digitar(Campo(KeyboardType.Date), "4"));
            // A month cannot start with 3, so that key is dropped and 31 stays.
            Assert.Equal("31", Digitar(Campo(KeyboardType.Date), "313"));
            // 30 February is cleared, and so is 31 April, since April has 30 days.
            Assert.Null(Digitar(Campo(KeyboardType.Date), "3002"));
            Assert.Null(Digitar(Campo(KeyboardType.Date), "3104"));
            // A year after the current one is refused, leaving day and month.
            Assert.Equal("01/01", Digitar(Campo(KeyboardType.Date), "0101" + (DateTime.Now.Year + 1)));
            // 29 February stands only in a leap year: 2019 is dropped, 2020 kept.
            Assert.Equal("29/02", Digitar(Campo(KeyboardType.Date), "29022019"));
            Assert.Equal("29/02/2020", Digitar(Campo(KeyboardType.Date), "29022020"));
            // A non-digit is dropped.
            Assert.Equal("29/0", Digitar(Campo(KeyboardType.Date), "290-"));
        }

        [Fact]
        public void ValidadeDoCartaoAceitaMesEAnoNaoPassados()
        {
            // Two-digit current year; the expected strings are built from it.
            var ano = DateTime.Now.Year % 100;
            Assert.Equal($"12/{ano + 1}", Digitar(Campo(KeyboardType.CreditCardDate), $"12{ano + 1}"));
            // A partial year is kept while it can still become a valid one.
            Assert.Equal("12/1", Digitar(Campo(KeyboardType.CreditCardDate), "121"));
            // Last year is refused and the text falls back to the month alone.
            Assert.Equal("12", Digitar(Campo(KeyboardType.CreditCardDate), $"12{ano - 1}"));
            // A month starting with 2 clears the field.
            Assert.Null(Digitar(Campo(KeyboardType.CreditCardDate), "2"));
            // A digit after a full MM/YY is dropped.
            Assert.Equal($"12/{ano + 1}", Digitar(Campo(KeyboardType.CreditCardDate), $"12{ano + 1}1"));
        }

        [Fact]
        public void NumericoSoLimitaOTamanhoERecusaSeparador()
        {
            // With MaxLength 3 the fourth digit is dropped; no other mask applies to Numeric.
            Assert.Equal("123", Digitar(Campo(KeyboardType.Numeric, 3), "1234"));
            Assert.Equal("12", Digitar(Campo(KeyboardType.Numeric, 3), "12,"));
            // KeyboardType.None leaves any text as typed.
            Assert.Equal("4-1.", Digitar(Campo(KeyboardType.None), "4-1."));
        }

        // ---- LinkLabel ----

        [Fact]
        public async Task LinkLabelMostraTextoECorEToqueAvisaUmaVezDepoisDoPiscar()
        {
            var link = new LinkLabel { Text = "Criar minha conta", ColorDefault = Color.Red, ColorTapped = Color.Green };
            var label = link.FindByName<Label>("label");
            var sublinhado = link.FindByName<ContentView>("content");
            Assert.Equal("Criar minha conta", label.Text);
            // Plataforma gives 14 for every named size, so this 20 does not come through
            // GetNamedSize.
            Assert.Equal(20, label.FontSize);
            Assert.Equal(Color.Red, label.TextColor);
            Assert.Equal(Color.Red, sublinhado.BackgroundColor);

            var toques = 0;
            var avisado = new TaskCompletionSource<Color>();
            link.Tapped += (s, e) => { toques++; avisado.TrySetResult(label.TextColor); };
            // The tap recognizer sits on the link's content view; SendTapped fires it as a touch
            // would.
            var gesto = (TapGestureRecognizer)((View)link.Content).GestureRecognizers[0];
            gesto.SendTapped((View)link.Content);

            // Durante o piscar: a cor do toque, e ainda sem aviso
            Assert.Equal(Color.Green, label.TextColor);
            Assert.Equal(Color.Green, sublinhado.BackgroundColor);
            Assert.Equal(0, toques);
            // Waits up to five seconds for Tapped; WhenAny returning the event's task proves it
            // fired before the timeout.
            Assert.Same(avisado.Task, await Task.WhenAny(avisado.Task, Task.Delay(5000)));
            // The color captured when Tapped fired is already red again, so the event comes after
            // the flash ends.
            Assert.Equal(Color.Red, await avisado.Task);
            Assert.Equal(Color.Red, sublinhado.BackgroundColor);
            // The extra wait would catch a second Tapped: TrySetResult tolerates it, but toques
            // would reach 2.
            await Task.Delay(200);
            Assert.Equal(1, toques);
        }

        // ---- ListViewAlternatingRowProcessor em ViewCells reais ----

        static ViewCell[] Celulas(int n)
        {
            var celulas = new ViewCell[n];
            // Each cell holds a Label, whose BackgroundColor the processor sets.
            for (var i = 0; i < n; i++) celulas[i] = new ViewCell { View = new Label { Text = "linha " + i } };
            return celulas;
        }

        [Fact]
        public void LinhasAlternamECelulaTocadaDestacaERestaura()
        {
            var azul = Color.FromHex("#E1F0FD");
            var cinza = Color.FromHex("#EEEEEE");
            var selecionada = Color.FromHex("#92C7F8");
            var processador = ListViewAlternatingRowProcessor.GetDefault();
            var celulas = Celulas(3);
            foreach (var c in celulas) processador.SetBackColor(c);
            // The default processor alternates light blue and gray, starting with blue.
            Assert.Equal(new[] { azul, cinza, azul }, Array.ConvertAll(celulas, c => c.View.BackgroundColor));

            // The ListView needs items so NotifyRowTapped has rows at the tapped indexes; the
            // cells passed are the test's own.
            var lista = new ListView { ItemsSource = new[] { 0, 1, 2 } };
            lista.NotifyRowTapped(1, celulas[1]);
            Assert.Equal(selecionada, celulas[1].View.BackgroundColor);
            lista.NotifyRowTapped(0, celulas[0]);
            Assert.Equal(selecionada, celulas[0].View.BackgroundColor);
            // Tapping another row highlights it and gives the previous cell its own alternating
            // color back.
            Assert.Equal(cinza, celulas[1].View.BackgroundColor);
        }

        [Fact]
        public void CorDaLinhaVemDaOrdemDasChamadasNaoDaPosicao()
        {
            var processador = new ListViewAlternatingRowProcessor(Color.Black, Color.White, Color.Red);
            var celulas = Celulas(2);
            var vazia = new ViewCell();
            processador.SetBackColor(celulas[0]);
            // The cell without a View takes no color and does not advance the alternation: the
            // three calls on cells with a View get Black, White and Black in turn, so celulas[0]
            // ends Black from both its calls.
            processador.SetBackColor(vazia);
            processador.SetBackColor(celulas[1]);
            processador.SetBackColor(celulas[0]);
            Assert.Equal(Color.Black, celulas[0].View.BackgroundColor);
            Assert.Equal(Color.White, celulas[1].View.BackgroundColor);

            // A célula repetida tem o toque duas vezes: destaca e, no toque seguinte noutra, volta à sua cor
            var lista = new ListView { ItemsSource = new[] { 0, 1 } };
            lista.NotifyRowTapped(0, celulas[0]);
            Assert.Equal(Color.Red, celulas[0].View.BackgroundColor);
            lista.NotifyRowTapped(1, celulas[1]);
            // The next tap on another row gives celulas[0] back its own color, Black, not White.
            Assert.Equal(Color.Black, celulas[0].View.BackgroundColor);
        }

        /// <summary>O mínimo da plataforma que estas partes usam: os tamanhos nomeados (XAML do LinkLabel) e os assemblies (o DependencyService da ListView).</summary>
        class Plataforma : IPlatformServices
        {
            /// <summary>
            /// Every named size is 14 and GetAssemblies lists the loaded assemblies; any other
            /// platform call throws NotImplementedException, so a test that reaches one fails.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public bool IsInvokeRequired => throw new NotImplementedException();
            public void BeginInvokeOnMainThread(Action action) => throw new NotImplementedException();
            public OSAppTheme RequestedTheme => throw new NotImplementedException();
            public string RuntimePlatform => throw new NotImplementedException();
            public Ticker CreateTicker() => throw new NotImplementedException();
            public string GetHash(string input) => throw new NotImplementedException();
            public string GetMD5Hash(string input) => throw new NotImplementedException();
            public Color GetNamedColor(string name) => throw new NotImplementedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotImplementedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotImplementedException();
            public void OpenUriAction(Uri uri) => throw new NotImplementedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotImplementedException();
            public void QuitApplication() => throw new NotImplementedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotImplementedException();
        }
    }
}
