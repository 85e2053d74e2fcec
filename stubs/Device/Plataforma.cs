// Stands in for the phone: the Xamarin.Forms platform services, run by one single-threaded loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Aparelho
{
    /// <summary>O laço do aparelho: a fila de trabalho, os temporizadores e as operações assíncronas em curso.</summary>
    class Laco : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> fila = new Queue<(SendOrPostCallback, object)>();
        readonly List<(DateTime Quando, TimeSpan Intervalo, Func<bool> Acao)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        int operacoes;
        public Thread Thread;
        public readonly List<string> Avisos = new List<string>();
        public int Operacoes => operacoes;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (fila) { fila.Enqueue((d, state)); Monitor.PulseAll(fila); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using var feito = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { feito.Set(); } }, state);
            feito.Wait();
        }

        public override void OperationStarted() => Interlocked.Increment(ref operacoes);
        public override void OperationCompleted() => Interlocked.Decrement(ref operacoes);
        public override SynchronizationContext CreateCopy() => this;

        public void Temporizador(TimeSpan intervalo, Func<bool> acao)
        {
            lock (fila) { timers.Add((DateTime.UtcNow + intervalo, intervalo, acao)); Monitor.PulseAll(fila); }
        }

        /// <summary>Roda a ação no laço e depois o trabalho que ela gerou, até <paramref name="ocioso"/> (no máximo 30 s).</summary>
        public void Rodar(Action acao, Func<bool> ocioso, Action depois)
        {
            var antes = Current;
            SetSynchronizationContext(this);
            Thread = Thread.CurrentThread;
            try
            {
                Executa(acao);
                Executa(depois);
                var limite = DateTime.UtcNow.AddSeconds(30);
                var quieto = false;
                while (true)
                {
                    (SendOrPostCallback, object)? item = null;
                    (DateTime, TimeSpan Intervalo, Func<bool> Acao)? timer = null;
                    lock (fila)
                    {
                        if (fila.Count > 0) item = fila.Dequeue();
                        else if (timers.Count > 0 && timers.Min(t => t.Quando) <= DateTime.UtcNow)
                        {
                            var i = timers.FindIndex(t => t.Quando <= DateTime.UtcNow);
                            timer = timers[i];
                            timers.RemoveAt(i);
                        }
                    }
                    if (item != null) { Executa(() => item.Value.Item1(item.Value.Item2)); Executa(depois); quieto = false; continue; }
                    if (timer != null)
                    {
                        var t = timer.Value;
                        Executa(() => { if (t.Acao()) Temporizador(t.Intervalo, t.Acao); });
                        Executa(depois);
                        continue;
                    }
                    // Ocioso só depois de um instante sem trabalho novo (uma resposta HTTP que ainda volta).
                    if (ocioso()) { if (quieto) break; quieto = true; }
                    else quieto = false;
                    if (DateTime.UtcNow > limite) { Avisos.Add("tempo esgotado: o aplicativo não ficou ocioso em 30 s"); break; }
                    lock (fila)
                    {
                        var espera = 20;
                        if (timers.Count > 0) espera = (int)Math.Clamp((timers.Min(t => t.Quando) - DateTime.UtcNow).TotalMilliseconds, 0, 20);
                        if (fila.Count == 0) Monitor.Wait(fila, espera);
                    }
                }
            }
            finally { SetSynchronizationContext(antes); }
        }

        void Executa(Action acao)
        {
            try { acao(); }
            catch (Exception e)
            {
                while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
                Avisos.Add($"erro: {e.GetType().FullName}: {e.Message}");
            }
        }

        public bool Vazio { get { lock (fila) return fila.Count == 0; } }
    }

    /// <summary>Conta as requisições HTTP em voo no processo (os eventos de diagnóstico do HttpClient).</summary>
    class Requisicoes : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int emVoo;
        static Requisicoes instancia;
        public static int EmVoo => emVoo;
        public static void Observar()
        {
            if (instancia != null) return;
            instancia = new Requisicoes();
            DiagnosticListener.AllListeners.Subscribe(instancia);
        }
        public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref emVoo);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref emVoo);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    class Servicos : IPlatformServices
    {
        readonly Laco laco;
        public Servicos(Laco laco) { this.laco = laco; }
        public bool IsInvokeRequired => Thread.CurrentThread != laco.Thread;
        /// <summary>
        /// Always Light and always Android here, whatever the host; on a device Xamarin.Forms
        /// reports the phone's theme setting and its real platform.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => laco.Post(_ => action(), null);
        public Ticker CreateTicker() => new Relogio(laco);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            NamedSize.Caption => 12, _ => 14,
        };
        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var cliente = new HttpClient();
            return new MemoryStream(await cliente.GetByteArrayAsync(uri, cancellationToken));
        }
        /// <summary>
        /// Gives no store at all, unlike Xamarin.Forms, which hands back the app's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => null;
        /// <summary>
        /// Only adds the address to the loop's notices; on a phone Xamarin.Forms opens it in the
        /// browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => laco.Avisos.Add("aberto no navegador: " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => laco.Temporizador(interval, callback);
        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 100 by 20 whatever its content or the constraints, where a device
        /// measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    /// <summary>O relógio das animações: um sinal a cada 16 ms pelo laço.</summary>
    class Relogio : Ticker
    {
        readonly Laco laco;
        int vez;
        public Relogio(Laco laco) { this.laco = laco; }
        protected override void EnableTimer()
        {
            var esta = ++vez;
            laco.Temporizador(TimeSpan.FromMilliseconds(16), () => { if (esta == vez) SendSignals(); return esta == vez; });
        }
        protected override void DisableTimer() => vez++;
    }

    class Info : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080 by 1920 screen at scale 3, where DeviceInfo on a phone reports its real
        /// display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class Recursos : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so styles looked up through Device.Styles find nothing;
        /// Xamarin.Forms platforms fill it with their system text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Guarda Application.Properties num arquivo JSON.</summary>
    class Propriedades : IDeserializer
    {
        readonly string arquivo;
        public Propriedades(string arquivo) { this.arquivo = arquivo; }
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> dados = File.Exists(arquivo)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(arquivo)) : null;
            return Task.FromResult(dados ?? new Dictionary<string, object>());
        }
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(arquivo, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}
