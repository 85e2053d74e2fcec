/*
 * Chooses the start page from the stored email and password, offers a store update when the
 * installed version is not the latest, and clears the shared HTTP token on resume if either
 * credential is missing.
 */
using System;
using Jarvis.Connections.Http;
using QuabeRio.Helpers;
using QuabeRio.Utils;
using QuabeRio.Views.Outros;
using QuabeRio.Views.Usuarios;
using Plugin.LatestVersion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio
{
    public partial class App : Application
    {

        public App ()
        {
            InitializeComponent();

            // Both stored values must pass the check for automatic login; if either fails, the
            // introduction page is shown instead.
            if (Validar.StringNaoNula(Settings.Email) && Validar.StringNaoNula(Settings.Senha))
                MainPage = new NavigationPage(new LoginAutomatico(Settings.Email, Settings.Senha));
            else
                MainPage = new NavigationPage(new Introducao());
        }

        protected override async void OnStart ()
        {
            try
            {
                // Because OnStart is async void, the empty catch is what keeps a failed version
                // check or alert from escaping.
                bool isLatest = await CrossLatestVersion.Current.IsUsingLatestVersion();
                if (!isLatest)
                {
                    // MainPage is already set by the constructor, so the alert has a page to
                    // appear on.
                    var result = await MainPage.DisplayAlert(null,"Há uma nova versão disponível. Deseja fazer o download agora?", "Sim", "Não");
                    if (result == true)
                    {
                        await CrossLatestVersion.Current.OpenAppInStore();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnSleep ()
        {
           
        }

        protected override void OnResume()
        {
            // Either credential failing the check is enough to clear the token.
            if (!Validar.StringNaoNula(Settings.Email) || !Validar.StringNaoNula(Settings.Senha))
                HttpAdapter.Token = null;
        }
    }
}
