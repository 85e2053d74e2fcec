/*
 * A three-stage sign-up page whose stages are separate layouts shown or hidden in turn: user
 * details, then terms of use, then a completion screen. Each time the page appears it fetches pet
 * information from the server, and the ReferenciaId from that result is later sent with the new
 * user. Accepting the terms posts the user with a hashed password, and the returned status either
 * shows an alert or moves to the completion stage. From there the credentials are stored in
 * Settings and an automatic-login page replaces the whole navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Threading;
using System.Linq;
using System.Threading.Tasks;

using QuabeRio.Models;
using QuabeRio.Helpers;
using QuabeRio.Enums;

using Jarvis.Connections.Http;
using Jarvis.Utils;

using Acr.UserDialogs;
using System;

namespace QuabeRio.Views.Usuarios
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CriarMinhaConta : ContentPage
    {
        /// <summary>
        /// A new source is created on each appearance and cancelled on disappearance, so a fetch
        /// still running when the page is left gets a signalled token.
        /// </summary>
        CancellationTokenSource cancellation;

        /// <summary>
        /// Filled by Sincronizar. Its ReferenciaId is copied into the user sent at registration.
        /// </summary>
        InformacoesPet informacoes;
        Page pagina_login;

        public CriarMinhaConta (Page pagina_login)
		{
			InitializeComponent ();

            this.pagina_login = pagina_login;

            // Loads the terms text shown in the terms-of-use stage.
            webView.Source = "https://www.terms-provider.example/termos.htm";
        }

        /// <summary>
        /// The fetch is awaited before base.OnAppearing. Any exception, including one from the
        /// token being cancelled, is caught here rather than escaping the async void method.
        /// </summary>
        protected async override void OnAppearing()
        {
            NavigationPage.SetHasNavigationBar(this, true);

            try
            {
                cancellation = new CancellationTokenSource();
                await Sincronizar(cancellation.Token);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                // Gives the same error display that Sincronizar shows when the fetch returns null.
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// On the terms stage, back returns to the details stage and returning true consumes the
        /// press. On the completion stage it returns false without calling base, so the press is
        /// reported as unhandled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (layoutTermoUso.IsVisible)
            {
                layoutTermoUso.IsVisible = false;
                layoutInformacoesUsuario.IsVisible = true;

                this.Title = "Informações do usuário";

                return true;
            }
            else if (layoutCadastroConcluido.IsVisible == true)
            {
                return false;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// One handler for the three stage buttons, dispatched by comparing the sender with each
        /// button field.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
		{
            Button button = sender as Button;

            if (button != null)
            {
                if (button == buttonLayoutInformacoesUsuario)
                {
                    // If any of the four fields reports invalid or the CEP is empty, every field
                    // gets the required-field message before Validate runs. Whichever fields fail
                    // then show that message.
                    if (!(textNome.IsValid && textEmail.IsValid && textSenha.IsValid && textConfirmarSenha.IsValid) || textCep.Text.Length == 0)
                    {
                        textNome.AlertText = textEmail.AlertText = textSenha.AlertText = textConfirmarSenha.AlertText = textCep.AlertText = "Este campo é obrigatório";

                        textNome.Validate();
                        textEmail.Validate();
                        textSenha.Validate();
                        textConfirmarSenha.Validate();
                        textCep.Validate();

                        return;
                    }

                    // Password fields are re-validated first so their alerts match their current
                    // state. Only the email field then gets the format message.
                    if (!Validate.Email(textEmail.Text))
                    {
                        textSenha.Validate();
                        textConfirmarSenha.Validate();

                        textEmail.AlertText = "E-mail inválido";
                        textEmail.AlertIsVisible = true;

                        return;
                    }

                    // The length is counted before trimming. For example, "abc12" has 5 characters
                    // and is rejected, while "abc123" passes.
                    if (textSenha.Text.Length < 6)
                    {
                        textEmail.Validate();
                        textConfirmarSenha.Validate();

                        textSenha.AlertText = "A senha deve ter pelo menos 6 caracteres";
                        textSenha.AlertIsVisible = true;

                        return;
                    }

                    // String Equals compares contents, so differing text flags both password
                    // fields together.
                    if (!Equals(textSenha.Text, textConfirmarSenha.Text))
                    {
                        textEmail.Validate();


                        textSenha.AlertText = textConfirmarSenha.AlertText = "As senhas não conferem";
                        textSenha.AlertIsVisible = textConfirmarSenha.AlertIsVisible = true;

                        return;
                    }


                    // All checks have passed at this point. Validating every field, including the
                    // phone, refreshes their alerts before moving to the terms stage.
                    textNome.Validate();
                    textEmail.Validate();
                    textSenha.Validate();
                    textConfirmarSenha.Validate();
                    textCep.Validate();
                    textTelefone.Validate();

                    layoutInformacoesUsuario.IsVisible = false;
                    layoutTermoUso.IsVisible = true;

                    Title = "Termos de Uso";

                }
                else if (button == buttonLayoutTermoUso)
                {
                    // Registration cannot be sent until the terms checkbox is checked.
                    if (!checkTermoUso.Checked)
                    {
                        await DisplayAlert(null, "Por favor, leia e aceite os Termos de Uso.", "OK");
                        return;
                    }

                    UserDialogs.Instance.ShowLoading("Enviando...");

                    Usuario usuario = new Usuario
                    {
                        Nome = textNome.Text,
                        Email = textEmail.Text.Trim(),
                        Senha = Encrypt.SHA1EncodeToUpper(textSenha.Text.Trim()),
                        TipoConta = Utils.TipoConta.Cliente,
                        Cep = textCep.Text.Trim(),
                        Telefone = textTelefone.Text.Trim(),
                        ReferenciaId = informacoes.ReferenciaId
                    };

                    CadastrarUsuario cadastro = await HttpAdapter.PostAsync<CadastrarUsuario>("https://api.example", "/api/usuarios/cadastrar", usuario);

                    UserDialogs.Instance.HideLoading();

                    // ERRO, EMAIL_EXISTENTE and EXCEPTION show an alert and leave the user on the
                    // terms stage so they can retry. Both success values move to the completion
                    // stage, and the CEP-not-served variant also shows a notice. Any other value
                    // falls to the connectivity message.
                    switch (cadastro)
                    {
                        case CadastrarUsuario.ERRO:
                            await DisplayAlert(null, "Não foi possível completar o cadastro. Por favor, verifique se os dados informados estão corretos ou entre em contato com o suporte informando o ocorrido.", "OK");
                            break;
                        case CadastrarUsuario.EMAIL_EXISTENTE:
                            await DisplayAlert(null, "E-mail já cadastrado. Por favor, utilize outro e-mail e tente novamente.", "OK");
                            break;
                        case CadastrarUsuario.EXCEPTION:
                            await DisplayAlert(null, "Não foi possível completar o cadastro. Por favor, entre em contato com o suporte informando o ocorrido.", "OK");
                            break;
                        case CadastrarUsuario.SUCESSO:
                            layoutTermoUso.IsVisible = false;
                            layoutCadastroConcluido.IsVisible = true;

                            this.Title = "Cadastro concluído";
                            break;
                        case CadastrarUsuario.SUCESSO_CEP_NAO_ATENDIDO:
                            layoutTermoUso.IsVisible = false;
                            layoutCadastroConcluido.IsVisible = true;
                            this.Title = "Cadastro concluído";

                            await DisplayAlert(null, "Ooops! Em seu CEP ainda não tem atendimento. Manda uma mensagem pra gente (11 95555-0100)! Faremos o possível para te atender! 🙂", "OK");
                            
                            break;
                        default:
                            await DisplayAlert(null, "Não foi possível completar o cadastro. Por favor, verifique sua conexão com a internet e tente novamente.", "OK");
                            break;
                    }
                }
                else if (button == buttonLayoutCadastroConcluido)
                {
                    // Persists the email and hashed password so the automatic-login page, and
                    // later sessions, can use them.
                    Settings.Email = textEmail.Text.Trim();
                    Settings.Senha = Encrypt.SHA1EncodeToUpper(textSenha.Text.Trim());

                    await Navigation.PushAsync(new LoginAutomatico(Settings.Email, Settings.Senha));

                    // After the push, every page below the new top is removed, leaving the
                    // automatic-login page alone on the stack. ToList snapshots the pages first,
                    // because RemovePage changes the live stack while it is being enumerated.
                    foreach (var page in Navigation.NavigationStack.Take(Navigation.NavigationStack.Count - 1).ToList())
                    {
                        Navigation.RemovePage(page);
                    }
                }
            }
        }

        /// <summary>
        /// Back on the details stage asks for confirmation before popping the page. Back on the
        /// terms stage returns to the details stage without asking, and the entered values are
        /// kept.
        /// </summary>
        async void ButtonVoltar_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;

            if (button != null)
            {
                if (button == buttonLayoutInformacoesUsuarioVoltar)
                {
                    var resposta = await this.DisplayAlert(null, "Deseja sair? Todas as informações inseridas serão perdidas.", "Sim", "Não");
                    if (resposta == true)
                    {
                        await Navigation.PopAsync();
                    }
                }

                else if (button == buttonLayoutTermoUsoVoltar)
                {
                    layoutTermoUso.IsVisible = false;
                    layoutInformacoesUsuario.IsVisible = true;

                    this.Title = "Informações do usuário";
                }
            }
        }

        /// <summary>
        /// A null result shows the error frame instead of the spinner. On success only the spinner
        /// stops, so the details stage stays usable.
        /// </summary>
        async Task Sincronizar(CancellationToken cancellation)
        {
            indicador.IsRunning = true;

            informacoes = await HttpAdapter.GetAsync<InformacoesPet>("https://api.example", "/api/informacoes/pets", cancellation);

            if(informacoes == null)
            {
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
            }
            else
            {
                // The navigation back button is hidden only after a successful fetch. The stage
                // Voltar buttons and OnBackButtonPressed then control going back.
                NavigationPage.SetHasBackButton(this, false);
                indicador.IsRunning = false;
            }
        }
    }
}
