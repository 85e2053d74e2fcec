/*
 * Shows the partnership terms in a web view and lets the user accept them or go back to login.
 * Accepting requires the checkbox and a PUT with the user's Id; on a true result the in-memory
 * user is marked as accepted, the collaborator menu opens and every earlier page leaves the stack.
 * Going back clears the stored email and password and replaces this page with Login. Users who
 * already accepted see the terms without the button panel.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Helpers;
using QuabeRio.Models;
using QuabeRio.Utils;
using QuabeRio.Views.Usuarios;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Colaborador {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermoParceria : ContentPage {

        private Usuario usuario;

        public TermoParceria(Usuario usuario) {

            InitializeComponent();

            webView.Source = "https://www.termos-parceria.example/termos.htm";

            this.usuario = usuario;

            if (usuario.TermoAceito) {
                panelBotoes.IsVisible = false;
            }

        }

        protected override void OnAppearing() {
            NavigationPage.SetHasNavigationBar(this, true);

            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
        }

        private async void Button_Clicked(object sender, EventArgs e) {
            if (!checkTermoUso.Checked) {
                await DisplayAlert(null, "Para continuar é necessário concordar com o Termo de Parceria", "OK");

                return;
            }

            var termoAssinado = await HttpAdapter.PutAsync<bool>("https://api.example", Constantes.PUT_ACEITAR_TERMO(usuario.Id), null);
            UserDialogs.Instance.HideLoading();

            // A false result leaves the user unchanged, so the user can accept again.
            if (!termoAssinado) {
                await DisplayAlert(null, "Ocorreu um erro ao assinar o termo. Tente novamente mais tarde.", "OK");

                return;
            }

            usuario.TermoAceito = true;

            await Navigation.PushAsync(new MenuColaborador(usuario));

            // Take(Count - 1) keeps only the just-pushed menu; a stack of three pages loses its
            // first two, so back cannot return here.
            foreach (var page in Navigation.NavigationStack.Take(Navigation.NavigationStack.Count - 1).ToList()) {
                Navigation.RemovePage(page);
            }
        }

        private async void ButtonVoltar_Clicked(object sender, EventArgs e) {

            Helpers.Settings.Email = null;
            Helpers.Settings.Senha = null;

            // Login is pushed first, so this page is no longer current when it is removed.
            await Navigation.PushAsync(new Login());
            Navigation.RemovePage(this);
        }
    }
}
