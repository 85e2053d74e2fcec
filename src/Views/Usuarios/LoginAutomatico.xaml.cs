/*
 * Signs in automatically with credentials passed to the constructor when the page appears, then
 * routes by account type. A successful login stores the bearer token on HttpAdapter before pushing
 * the client menu, the collaborator menu or the partnership terms page. Other account types get an
 * alert and the login page. When a user came back, all pages except the newly pushed one are then
 * removed.
 */
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using QuabeRio.Views.Colaborador;
using QuabeRio.Views.Outros;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Usuarios
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginAutomatico : ContentPage
    {
        private string email;
        private string senha;
        public LoginAutomatico(string email, string senha)
        {
            InitializeComponent();
            this.email = email;
            this.senha = senha;
        }

        protected async override void OnAppearing()
        {
            LoginRequest req = new LoginRequest();
            req.username = this.email;
            req.password = this.senha;
            // A null response falls through to the else branch the same way as a missing user.
            LoginResponse response = await HttpAdapter.PostAsync<LoginResponse>("https://api.example", Constantes.POST_LOGIN, req);
            Usuario dados = response?.usuario;
            if (dados != null)
            {
                if (dados.TipoConta == TipoConta.Cliente)
                {
                    // Token and header name are set on HttpAdapter itself, so later requests made
                    // through it carry this authorization.
                    HttpAdapter.Token = "Bearer " + response.token;
                    HttpAdapter.HeaderTokenName = "Authorization";
                    await Navigation.PushAsync(new MenuPrincipal(dados));
                }
                else if (dados.TipoConta == TipoConta.Colaborador)
                {
                    HttpAdapter.Token = "Bearer " + response.token;
                    HttpAdapter.HeaderTokenName = "Authorization";
                    // Collaborators who have not accepted the terms see TermoParceria first.
                    if (dados.TermoAceito)
                    {
                        await Navigation.PushAsync(new MenuColaborador(dados));
                    }
                    else
                    {
                        await Navigation.PushAsync(new TermoParceria(dados));
                    }
                }
                else
                {
                    await DisplayAlert(null, "Esta conta não possui acesso ao aplicativo.", "OK");
                    await Navigation.PushAsync(new Login());
                }
                // ToList copies the stack before removal starts. For example, [Login,
                // LoginAutomatico, MenuPrincipal] removes the first two.
                foreach (Page page in Navigation.NavigationStack.Take(Navigation.NavigationStack.Count - 1).ToList())
                {
                    Navigation.RemovePage(page);
                }
            }
            else
            {
                // No stack cleanup happens on this path, so this page stays beneath Login.
                await Navigation.PushAsync(new Login());
            }
            base.OnAppearing();
        }
    }
}
