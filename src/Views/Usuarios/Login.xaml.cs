/*
 * Handles the login screen. It checks the e-mail and password fields, posts the credentials to the
 * login endpoint through HttpAdapter, and on success routes the user to a page that depends on the
 * account type. Before that navigation it saves the credentials to settings and sets the
 * Authorization bearer token, then clears the pages beneath the new one. Failures show an alert
 * and clear the token.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

using Acr.UserDialogs;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Jarvis.Connections.Http;

using QuabeRio.Utils;
using QuabeRio.Models;
using QuabeRio.Views.Outros;
using QuabeRio.Views.Colaborador;

namespace QuabeRio.Views.Usuarios
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
	  public Login()
	  {
	    InitializeComponent ();
	  }

	  async void ButtonLogin_Clicked(object sender, EventArgs e)
	  {
	    // Validation stops at the first failing field, so each tap shows at most one alert.
	    if (!Validar.EmailValido(textEmail.Text)) {
	      await DisplayAlert(null, "Informe um e-mail válido", "OK");
	      return;
	    }

	    if (!Validar.StringNaoNula(textSenha.Text)) {
	      await DisplayAlert(null, "Informe uma senha.", "OK");
	      return;
	    }

        LoginRequest loginReq = new LoginRequest();
        loginReq.username = textEmail.Text;
        // The password goes through Validar.SHA1Encode before sending, and this encoded value is
        // also what gets stored in settings below.
        loginReq.password = Validar.SHA1Encode(textSenha.Text);

        UserDialogs.Instance.ShowLoading("Conectando...");
	    LoginResponse response = await HttpAdapter.PostAsync<LoginResponse>(
	      "https://api.example", Constantes.POST_LOGIN, loginReq
	    );
	    UserDialogs.Instance.HideLoading();

	    // A null response is treated as a connection problem rather than bad credentials.
	    if (response != null)
	    {
	      if (response.success)
	      {
              // Retornar os dados do usuário
              Usuario u = response.usuario;

            if (u.TipoConta == TipoConta.Cliente)
            {
                Helpers.Settings.Email = loginReq.username;
                Helpers.Settings.Senha = loginReq.password;

                // Token and header name are set before pushing the next page, so requests made
                // from that page carry the Authorization header.
                HttpAdapter.Token = "Bearer " + response.token;
                HttpAdapter.HeaderTokenName = "Authorization";

                // Página Principal normal
                await Navigation.PushAsync(new MenuPrincipal(u));
            }
            else if (u.TipoConta == TipoConta.Colaborador)
            {
                Helpers.Settings.Email = loginReq.username;
                Helpers.Settings.Senha = loginReq.password;

                HttpAdapter.Token = "Bearer " + response.token;
                HttpAdapter.HeaderTokenName = "Authorization";

                // O usuário precisa aceitar o termo
                if (u.TermoAceito)
                    await Navigation.PushAsync(new MenuColaborador(u));
                else
                    await Navigation.PushAsync(new TermoParceria(u));
            }
            else
            {
                // Other account types return here, before the stack cleanup, so the login page
                // stays in place.
                HttpAdapter.Token = null;
                await DisplayAlert(null, "Esta conta não possui acesso ao aplicativo.", "OK");
                return;
            }

            // Remove todas as telas das pilha, menos a atual (a raiz não pode ser removida)
            foreach (Page i in Navigation.NavigationStack.Take(Navigation.NavigationStack.Count - 1).ToList()) {
                Navigation.RemovePage(i);
            }
	      } else {
	        HttpAdapter.Token = null;
	        await DisplayAlert(null, "Usuário ou senha inválidos. Pode tentar novamente? 🙂", "OK");
	        return;
	      }
	    } else {
          await DisplayAlert(null, "Não foi possível realizar o login. Por favor, verifique sua conexão com a internet e tente novamente.", "OK");
        }

        // When no user came back, as after a null response, the token is cleared.
        if (response?.usuario == null) {
            HttpAdapter.Token = null;
        }
	  }

	  async void EsqueciMinhaSenha_Tapped(object sender, EventArgs e)
	  {
	    await Navigation.PushAsync(new EsqueciMinhaSenha());
	  }

	  async void CriarMinhaConta_Tapped(object sender, EventArgs e)
	  {
	    await Navigation.PushAsync(new CriarMinhaConta(this));
	  }
	}
}
