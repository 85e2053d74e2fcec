/*
 * Loads the dates on a user's agenda from an HTTP endpoint each time the page appears and shows
 * them in a list. Tapping a date opens HorarioCliente for that user and date. Every appearance
 * creates a new cancellation source whose token goes to the request, and leaving the page cancels
 * it. A null result or an exception shows the error frame, and an empty list shows the no-records
 * frame.
 */
using Jarvis.Connections.Http;

using QuabeRio.Models;
using QuabeRio.Utils;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pedidos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgendaCliente : ContentPage
    {
        private CancellationTokenSource cancellation;

        private Usuario usuario;

        public AgendaCliente(Usuario usuario)
        {
            InitializeComponent();

            this.usuario = usuario;
        }

        protected override async void OnAppearing()
        {
            try
            {
                cancellation = new CancellationTokenSource();

                await Sincronizar(cancellation.Token);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                frameErro.IsVisible = true;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Cancels the token given to the request started by the latest OnAppearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Clearing the selection stops the row from staying highlighted after a tap.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only DateTime items open a page; any other tapped item is ignored.
            if (e.Item is DateTime data)
            {
                await Navigation.PushAsync(new HorarioCliente(usuario, data));
            }
        }

        /// <summary>
        /// Both frames are hidden first so a reload doesn't keep an earlier state. Null means the
        /// request failed and zero items means no records; in both cases the indicator is hidden.
        /// On success it only stops running.
        /// </summary>
        private async Task Sincronizar(CancellationToken cancellation)
        {
            frameErro.IsVisible = false;

            frameNenhumCadastro.IsVisible = false;

            indicador.IsRunning = true;

            var lista = await HttpAdapter.GetAsync<List<DateTime>>("https://api.example", Constantes.GET_DATAS_AGENDA(usuario.Id), cancellation, HttpAdapter.Token);

            if (lista is null)
            {
                indicador.IsVisible = false;

                frameErro.IsVisible = true;
            }
            else if (lista.Count == 0)
            {
                indicador.IsVisible = false;

                frameNenhumCadastro.IsVisible = true;
            }
            else
            {
                list.ItemsSource = lista;

                indicador.IsRunning = false;
            }
        }
    }
}
