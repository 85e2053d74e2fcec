/*
 * Loads the given user's participations as a list of Recebivel over HTTP each time the page
 * appears, showing a loading dialog meanwhile. The request token is cancelled when the page
 * disappears. A null result triggers an error alert and pops the page, while a non-empty result
 * fills the list. Tapping a row opens its detail page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuabeRio.Utils.Constantes;

namespace QuabeRio.Views.Colaborador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Participacoes : ContentPage
    {
        Usuario usuario;
        CancellationTokenSource cancellation;

        public Participacoes(Usuario usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
        }

        protected override void OnDisappearing()
        {
            // The field stays null until the first OnAppearing creates a source.
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        protected override async void OnAppearing()
        {
            indicador.IsRunning = true;

            // A fresh source is made each time because a cancelled one cannot be reset.
            cancellation = new CancellationTokenSource();
            UserDialogs.Instance.ShowLoading("Conectando...");
            // Leaving the page cancels the request through this token; the next appearance loads
            // again.
            List<Recebivel> participacoes;
            try
            {
                participacoes = await HttpAdapter.GetAsync<List<Recebivel>>("https://api.example",GET_PARTICIPACOES(usuario.Id), cancellation.Token, HttpAdapter.Token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends quietly, with no alert and no navigation.
                UserDialogs.Instance.HideLoading();
                return;
            }

            UserDialogs.Instance.HideLoading();

            // A null result counts as a failed load.
            if (participacoes == null)
            {
                await DisplayAlert(null, "Erro ao carregar as participações. Por favor, tente novamente.", "OK");
                await Navigation.PopAsync();
            }
            else if (participacoes.Count > 0)
            {
                // An empty result leaves ItemsSource as it was.
                list.ItemsSource = participacoes;
            }

            indicador.IsRunning = false;

            base.OnAppearing();
        }

        /// <summary>
        /// Clears the highlight; navigation happens in OnItemTapped.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items that are not Recebivel cast to null and are ignored.
            var item = e.Item as Recebivel;

            if (item != null)
            {
                await Navigation.PushAsync(new DetalhesParticipacoes(item));
            }
        }
    }
}
