// Stands in for the phone's dialogs: alerts, action sheets, Acr.UserDialogs and the Rg.Plugins.Popup stack.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Aparelho
{
    /// <summary>Um diálogo aberto: as linhas que mostra, seus botões e o que faz com a resposta.</summary>
    class Dialogo
    {
        public string Tipo, Titulo, Mensagem, Cancelar;
        public List<string> Botoes = new List<string>();
        public Func<string, bool> Responder;
    }

    class Dialogos : IUserDialogs
    {
        public readonly List<Dialogo> Abertos = new List<Dialogo>();
        public string Carregando;

        /// <summary>
        /// Only records the title, where Acr.UserDialogs would show a progress dialog over the
        /// page.
        /// </summary>
        public void ShowLoading(string title = null) => Carregando = title ?? "Carregando...";
        public void HideLoading() => Carregando = null;

        public Task<DatePromptResult> DatePromptAsync()
        {
            var fim = new TaskCompletionSource<DatePromptResult>();
            Abrir(new Dialogo
            {
                Tipo = "data (aaaa-mm-dd)", Cancelar = "Cancelar", Botoes = { "Cancelar" },
                Responder = r =>
                {
                    if (r == "Cancelar") fim.SetResult(new DatePromptResult(false, DateTime.Today));
                    else if (DateTime.TryParseExact(r, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                        fim.SetResult(new DatePromptResult(true, d));
                    else return false;
                    return true;
                }
            });
            return fim.Task;
        }

        /// <summary>
        /// The cancel token is ignored, so the sheet stays open until it is answered; in
        /// Acr.UserDialogs cancelling the token dismisses it.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var fim = new TaskCompletionSource<string>();
            Abrir(Opcoes(title, cancel, destructive, buttons, r => fim.SetResult(r)));
            return fim.Task;
        }

        public static Dialogo Opcoes(string titulo, string cancelar, string destrutivo, IEnumerable<string> botoes, Action<string> responder)
        {
            var d = new Dialogo { Tipo = "opções", Titulo = titulo, Cancelar = cancelar };
            d.Botoes.AddRange(botoes ?? Enumerable.Empty<string>());
            if (destrutivo != null) d.Botoes.Add(destrutivo);
            if (cancelar != null) d.Botoes.Add(cancelar);
            d.Responder = r => { if (!d.Botoes.Contains(r)) return false; responder(r); return true; };
            return d;
        }

        public void Abrir(Dialogo d) => Abertos.Add(d);

        /// <summary>Responde o diálogo de cima que aceita <paramref name="texto"/>.</summary>
        public bool Responder(string texto)
        {
            for (var i = Abertos.Count - 1; i >= 0; i--)
            {
                var d = Abertos[i];
                var botao = d.Botoes.FirstOrDefault(b => string.Equals(b, texto, StringComparison.OrdinalIgnoreCase))
                    ?? d.Botoes.FirstOrDefault(b => b.Contains(texto, StringComparison.OrdinalIgnoreCase)) ?? texto;
                if (!d.Responder(botao)) continue;
                Abertos.Remove(d);
                return true;
            }
            return false;
        }
    }

    /// <summary>A pilha de popups, mostrada por cima da página.</summary>
    class Popups : IPopupNavigation
    {
        readonly List<PopupPage> pilha = new List<PopupPage>();
        readonly Action mudou;
        public Popups(Action mudou) { this.mudou = mudou; }
        public IReadOnlyList<PopupPage> PopupStack => pilha;

        /// <summary>
        /// animate is ignored and the push completes at once, while Rg.Plugins.Popup animates the
        /// page in when it is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            pilha.Add(page);
            mudou();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (pilha.Count == 0) throw new InvalidOperationException("Não há popup aberto.");
            pilha.RemoveAt(pilha.Count - 1);
            mudou();
            return Task.CompletedTask;
        }
    }
}
