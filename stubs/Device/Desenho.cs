// Stands in for the phone's screen: the visible elements as text, and finding what a command names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Aparelho
{
    public partial class Celular
    {
        /// <summary>A tela atual (antes dela, os avisos e erros desde a última vez).</summary>
        public string Tela()
        {
            var s = new List<string>(laco.Avisos);
            laco.Avisos.Clear();
            var pagina = Visiveis().LastOrDefault(p => !(p is PopupPage));
            if (dormindo) s.Add("(aplicativo em segundo plano)");
            else if (pagina == null) s.Add("(sem página)");
            else
            {
                s.Add("== " + (string.IsNullOrEmpty(pagina.Title) ? pagina.GetType().Name : pagina.Title) + " ==");
                Desenhar(pagina, 0, s);
                var barra = Visiveis().Where(p => !(p is PopupPage)).SelectMany(p => p.ToolbarItems).ToList();
                if (barra.Count > 0) s.Add("barra: " + string.Join(" ", barra.Select(t => $"({t.Text})")));
                foreach (var p in popups.PopupStack) { s.Add("-- popup --"); Desenhar(p, 1, s); }
            }
            foreach (var d in dialogos.Abertos)
            {
                s.Add("-- " + d.Tipo + " --");
                if (!string.IsNullOrEmpty(d.Titulo)) s.Add(d.Titulo);
                if (!string.IsNullOrEmpty(d.Mensagem)) s.Add(d.Mensagem);
                s.Add(string.Join(" ", d.Botoes.Select(b => $"({b})")));
            }
            if (dialogos.Carregando != null) s.Add("... " + dialogos.Carregando);
            if (CrossLatestVersion.Current is LatestVersionImplementation loja && loja.StoreOpened) s.Add("{loja de aplicativos aberta}");
            return string.Join(Environment.NewLine, s) + Environment.NewLine;
        }

        static bool Visivel(Element e) => !(e is VisualElement v) || v.IsVisible;

        /// <summary>Os filhos que a tela mostra de um elemento.</summary>
        static IEnumerable<Element> Filhos(Element e) => e switch
        {
            ContentPage p => new[] { p.Content },
            ListView l => new[] { l.Header as View }.Concat(Linhas(l).Select(c => (c.Celula as ViewCell)?.View)).Concat(new[] { l.Footer as View }),
            Layout l => ((ILayoutController)l).Children,
            _ => Enumerable.Empty<Element>(),
        };

        /// <summary>Os elementos visíveis sob <paramref name="e"/>, na ordem da tela.</summary>
        static IEnumerable<Element> Elementos(Element e)
        {
            if (e == null || !Visivel(e)) yield break;
            yield return e;
            foreach (var f in Filhos(e).ToList())
                foreach (var x in Elementos(f)) yield return x;
        }

        /// <summary>A camada que recebe os toques: o popup de cima, senão a página atual.</summary>
        Page Camada() => Visiveis().LastOrDefault();

        static List<(int Grupo, int Indice, Cell Celula)> Linhas(ListView l)
        {
            var r = new List<(int, int, Cell)>();
            ITemplatedItemsList<Cell> itens = ((ITemplatedItemsView<Cell>)l).TemplatedItems;
            for (var g = 0; g < itens.Count; g++)
                if (!l.IsGroupingEnabled) r.Add((0, g, itens[g]));
                else
                {
                    var grupo = itens.GetGroup(g);
                    for (var i = 0; i < grupo.Count; i++) r.Add((g, i, grupo[i]));
                }
            return r;
        }

        /// <summary>
        /// Alpha is dropped, so a half-transparent red shows the same as opaque red, #FF0000.
        /// </summary>
        static string Cor(Color c) => $"#{(int)(c.R * 255):X2}{(int)(c.G * 255):X2}{(int)(c.B * 255):X2}";

        static string Imagem(ImageSource s) => s switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            _ => "imagem",
        };

        /// <summary>Um componente de marcar com texto (as CheckBox com Text e Checked).</summary>
        static bool Marcavel(Element e, out string texto, out bool marcado)
        {
            var t = e.GetType();
            var p = t.GetProperty("Checked");
            marcado = p?.PropertyType == typeof(bool) && (bool)p.GetValue(e);
            texto = t.GetProperty("Text")?.GetValue(e) as string;
            return p?.PropertyType == typeof(bool) && t.GetProperty("Text")?.PropertyType == typeof(string);
        }

        static void Desenhar(Element e, int n, List<string> s)
        {
            if (e == null || !Visivel(e)) return;
            var recuo = new string(' ', 2 * n);
            void Linha(string texto) { if (!string.IsNullOrEmpty(texto)) s.AddRange(texto.Split('\n').Select(x => recuo + x.TrimEnd('\r'))); }
            switch (e)
            {
                case Label l: Linha(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(x => x.Text)) : l.Text); return;
                case Button b: Linha($"({b.Text})" + (b.IsEnabled ? "" : " desabilitado")); return;
                // Like a password box on a phone, the text shows as one asterisk per character, so
                // only its length can be checked.
                case InputView i: Linha($"[{i.Placeholder}] " + (i is Entry { IsPassword: true } ? new string('*', i.Text?.Length ?? 0) : i.Text)); return;
                case Picker p:
                    Linha($"<{p.Title}>: " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")
                        + "  opções: " + string.Join(" | ", p.Items) + (p.IsEnabled ? "" : "  desabilitado"));
                    // O aviso de um Picker com validação (AlertIsVisible/AlertText), como o de um Entry.
                    if (p.GetType().GetProperty("AlertIsVisible")?.GetValue(p) is true) Linha(p.GetType().GetProperty("AlertText")?.GetValue(p) as string);
                    return;
                case DatePicker d: Linha($"<data>: {d.Date:dd/MM/yyyy}"); return;
                case TimePicker t: Linha($"<hora>: {t.Time:hh\\:mm}"); return;
                case Image i: Linha("{" + Imagem(i.Source) + "}"); return;
                case WebView w: Linha("{web " + ((w.Source as UrlWebViewSource)?.Url ?? "html") + "}"); return;
                case BoxView x: if (x.Color != Color.Default) Linha("{" + Cor(x.Color) + "}"); return;
                case CheckBox c: Linha(c.IsChecked ? "[x]" : "[ ]"); return;
                case Switch w: Linha(w.IsToggled ? "[x] (chave)" : "[ ] (chave)"); return;
                case ActivityIndicator a: if (a.IsRunning) Linha("{carregando}"); return;
                case ListView l:
                    if (l.Header is View cabecalho) Desenhar(cabecalho, n, s);
                    var k = 0;
                    foreach (var (_, _, celula) in Linhas(l))
                    {
                        var linha = new List<string>();
                        if (celula is ViewCell vc) Desenhar(vc.View, n, linha);
                        else if (celula is TextCell tc) linha.Add(recuo + "  " + tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " - " + tc.Detail));
                        // Uma linha curta fica numa linha só.
                        var junta = string.Join(" ", linha.Select(x => x.Trim()));
                        if (junta.Length <= 72) linha = new List<string> { junta };
                        s.Add(recuo + $"{++k}. " + (linha.Count > 0 ? linha[0].TrimStart() : ""));
                        s.AddRange(linha.Skip(1));
                    }
                    if (l.Footer is View rodape) Desenhar(rodape, n, s);
                    return;
            }
            if (Marcavel(e, out var texto, out var marcado)) { Linha((marcado ? "[x] " : "[ ] ") + texto); return; }
            if (e is Layout)
            {
                // Um nível a mais só quando mais de um filho mostra algo.
                var partes = Filhos(e).Select(f => { var p = new List<string>(); Desenhar(f, n + 1, p); return p; }).Where(p => p.Count > 0).ToList();
                var antes = s.Count;
                foreach (var p in partes) s.AddRange(partes.Count > 1 ? p : p.Select(x => x.Substring(2)));
                if (s.Count == antes && e is ContentView fr && fr.BackgroundColor != Color.Default) Linha("{" + Cor(fr.BackgroundColor) + "}");
                return;
            }
            if (e is ContentPage pg) { Desenhar(pg.Content, n, s); return; }
            if (e is View) Linha("{" + e.GetType().Name + "}");
        }

        /// <summary>O texto que um elemento mostra, numa linha.</summary>
        static string Texto(Element e)
        {
            var s = new List<string>();
            Desenhar(e, 0, s);
            return string.Join(" ", s.Select(x => x.Trim()));
        }

        static bool Igual(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Contem(string a, string b) => a != null && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;

        static bool Sob(Element filho, Element pai)
        {
            for (var p = filho?.Parent; p != null; p = p.Parent) if (p == pai) return true;
            return false;
        }

        /// <summary>O campo visível de rótulo (placeholder, título) <paramref name="nome"/>, senão de x:Name <paramref name="nome"/>.</summary>
        T Campo<T>(string nome, Func<T, string> rotulo) where T : Element
        {
            var camada = Camada();
            var visiveis = Elementos(camada).OfType<T>().ToList();
            var achado = visiveis.FirstOrDefault(e => Igual(rotulo(e), nome));
            if (achado != null) return achado;
            Element porNome = null;
            try { porNome = camada.FindByName<Element>(nome); } catch (Exception) { }
            return porNome != null ? visiveis.FirstOrDefault(e => e == porNome || Sob(e, porNome))
                : visiveis.FirstOrDefault(e => Contem(rotulo(e), nome));
        }

        string Preencher(string resto)
        {
            var igual = resto.IndexOf('=');
            if (igual < 0) return "uso: fill <campo> = <texto>";
            var nome = resto.Substring(0, igual).Trim();
            var campo = Campo<InputView>(nome, i => i.Placeholder);
            if (campo == null) return "nada encontrado: campo " + nome;
            if (campo.IsReadOnly || !campo.IsEnabled) return "campo desabilitado: " + nome;
            // Digitado letra a letra, como num teclado (máscaras e comportamentos veem cada letra).
            campo.Text = "";
            foreach (var letra in resto.Substring(igual + 1).Trim())
                if (campo.MaxLength < 0 || (campo.Text?.Length ?? 0) < campo.MaxLength) campo.Text = (campo.Text ?? "") + letra;
            return null;
        }

        string Escolher(string resto)
        {
            var igual = resto.IndexOf('=');
            if (igual < 0) return "uso: pick <campo> = <opção>";
            var nome = resto.Substring(0, igual).Trim();
            var opcao = resto.Substring(igual + 1).Trim();
            var picker = Campo<Picker>(nome, p => p.Title);
            if (picker == null) return "nada encontrado: seletor " + nome;
            if (!picker.IsEnabled) return "seletor desabilitado: " + nome;
            var i = picker.Items.ToList().FindIndex(x => Igual(x, opcao));
            if (i < 0) i = picker.Items.ToList().FindIndex(x => Contem(x, opcao));
            if (i < 0) return $"nada encontrado: opção {opcao} em {nome}";
            picker.SelectedIndex = i;
            return null;
        }

        /// <summary>O que se pode tocar na camada de cima, com o texto que mostra.</summary>
        IEnumerable<(string Texto, Element Alvo, Action Tocar)> Tocaveis()
        {
            foreach (var e in Elementos(Camada()))
            {
                if (e is Button b) { yield return (b.Text, b, b.SendClicked); continue; }
                if (!(e is View v)) continue;
                foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>())
                    yield return (Texto(v), v, () => g.SendTapped(v));
                if (v is Label l && l.FormattedText != null)
                    foreach (var span in l.FormattedText.Spans)
                        foreach (var g in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                            yield return (span.Text, l, () => g.SendTapped(l));
                // On a phone the renderer flips these on a tap; here the tap sets IsChecked or
                // IsToggled directly, which raises the same change events.
                if (v is CheckBox c) yield return (Texto(c), c, () => c.IsChecked = !c.IsChecked);
                if (v is Switch w) yield return (Texto(w), w, () => w.IsToggled = !w.IsToggled);
            }
            if (popups.PopupStack.Count == 0)
                foreach (var t in Visiveis().SelectMany(p => p.ToolbarItems))
                    yield return (t.Text, t, ((IMenuItemController)t).Activate);
        }

        string Tocar(string resto)
        {
            var todos = Tocaveis().ToList();
            List<(string Texto, Element Alvo, Action Tocar)> Achar(string texto)
            {
                var r = todos.Where(t => Igual(t.Texto, texto)).ToList();
                if (r.Count == 0) r = todos.Where(t => Contem(t.Texto, texto)).ToList();
                // Entre um elemento e outro de dentro dele, o toque vai para o de dentro.
                return r.Where(t => !r.Any(o => Sob(o.Alvo, t.Alvo))).ToList();
            }
            var n = 1;
            var achados = Achar(resto);
            var fim = resto.LastIndexOf(' ');
            if (fim > 0 && int.TryParse(resto.Substring(fim + 1), out var k) && Achar(resto.Substring(0, fim)).Count > 0)
            {
                n = k;
                achados = Achar(resto.Substring(0, fim));
            }
            if (n < 1 || n > achados.Count) return "nada encontrado: " + resto;
            var alvo = achados[n - 1];
            // A phone ignores a touch on a disabled element; here the command reports it instead
            // of acting.
            if (alvo.Alvo is VisualElement ve && !ve.IsEnabled) return "desabilitado: " + alvo.Texto;
            alvo.Tocar();
            return null;
        }

        /// <summary>Passa o dedo para um lado (left, right) sobre o primeiro elemento da camada de cima que recebe esse gesto.</summary>
        string Deslizar(string lado)
        {
            if (!Enum.TryParse<SwipeDirection>(lado, true, out var direcao) || (direcao != SwipeDirection.Left && direcao != SwipeDirection.Right))
                return "uso: swipe left|right";
            foreach (var v in Elementos(Camada()).OfType<View>())
                foreach (var g in v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction.HasFlag(direcao)))
                {
                    // A real swipe reaches the view under the finger; here the first view in
                    // screen order with a recognizer for that direction gets it, and only that
                    // one.
                    g.SendSwiped(v, direcao);
                    return null;
                }
            return "nada encontrado: deslizar para " + lado;
        }

        /// <summary>Toca a linha <paramref name="numero"/> da primeira lista, ou roda a ação de contexto <paramref name="acao"/> dela.</summary>
        string Item(string numero, string acao)
        {
            var lista = Elementos(Camada()).OfType<ListView>().FirstOrDefault();
            if (lista == null) return "nada encontrado: lista";
            var linhas = Linhas(lista);
            if (!int.TryParse(numero, out var n) || n < 1 || n > linhas.Count) return "nada encontrado: linha " + numero;
            var (g, i, celula) = linhas[n - 1];
            if (acao == null)
            {
                // On a device the ListView renderer reports the tap; here NotifyRowTapped is
                // called directly, with the group index when grouping is on, so ItemTapped and
                // selection follow as they would from a real tap.
                if (lista.IsGroupingEnabled) lista.NotifyRowTapped(g, i, celula);
                else lista.NotifyRowTapped(i, celula);
                return null;
            }
            var menu = celula.ContextActions.FirstOrDefault(m => Igual(m.Text, acao));
            if (menu == null) return $"nada encontrado: ação {acao} na linha {n}";
            ((IMenuItemController)menu).Activate();
            return null;
        }
    }
}
