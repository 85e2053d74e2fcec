/*
 * Password-recovery page: it checks the typed e-mail, sends it to a remote endpoint and shows a
 * Portuguese alert chosen by the EnviarSenha status that comes back. A loading overlay covers the
 * request, and only a successful send closes the page.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeRio.Utils;
using QuabeRio.Enums;
using Jarvis.Connections.Http;

namespace QuabeRio.Views.Usuarios
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EsqueciMinhaSenha : ContentPage
    {
        public EsqueciMinhaSenha()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, not just at construction, and before the base handler.
            NavigationPage.SetHasNavigationBar(this, true);
            base.OnAppearing();
        }

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Only a Button sender gets through; any other sender leaves the handler with nothing
            // done.
            if (sender is Button)
            {
                // VERIFICA O E-MAIL
                if (Validar.EmailValido(textEmail.Text) == false)
                {
                    // An invalid e-mail stops here, before the loading overlay appears, so there
                    // is nothing to hide.
                    await DisplayAlert(null, "Informe um e-mail válido", "OK");
                    return;
                }

                UserDialogs.Instance.ShowLoading("Enviando...");


                // The request path is built from the typed e-mail, and the reply is read as an
                // EnviarSenha value that picks the alert below.
                var resultado = await HttpAdapter.GetAsync<EnviarSenha>("https://api.example", Constantes.GET_RECUPERAR_SENHA(textEmail.Text));

                UserDialogs.Instance.HideLoading();

                switch (resultado)
                {
                    // ERRO and ERRO_EDITAR show the same message.
                    case EnviarSenha.ERRO:

                        await DisplayAlert(null, "Não foi possível alterar a senha. Por favor, tente novamente ou entre em contato com o suporte informando o ocorrido.", "OK");

                        break;
                    case EnviarSenha.EMAIL_INCORRETO:

                        await DisplayAlert(null, "Não foi encontranda nenhuma conta com este e-mail. Por favor, informe o e-mail correto e tente novamente.", "OK");

                        break;
                    case EnviarSenha.ERRO_EDITAR:

                        await DisplayAlert(null, "Não foi possível alterar a senha. Por favor, tente novamente ou entre em contato com o suporte informando o ocorrido.", "OK");

                        break;
                    case EnviarSenha.ERRO_ENVIAR_EMAIL:

                        await DisplayAlert(null, "Não foi possível enviar o e-mail com a nova senha. Por favor, tente novamente ou entre em contato com o suporte informando o ocorrido.", "OK");

                        break;
                    case EnviarSenha.SUCESSO:
                        
                        await DisplayAlert(null, "Sua nova senha foi enviada para o e-mail informado.", "OK");
                        // The page is popped only after the user dismisses the success alert, so
                        // the message is seen first.
                        await Navigation.PopAsync();

                        break;
                    // Any other status lands here and is reported as a connection failure.
                    default:
                        
                        await DisplayAlert(null, "Não foi possível se conectar com o servidor. Por favor, verifique sua conexão com a internet e tente novamente.", "OK");

                        break;
                }
            }
        }
    }
}
