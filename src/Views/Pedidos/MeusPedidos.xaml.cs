/*
 * Loads and shows the orders of the user given to the constructor. Each time the page appears it
 * starts a fresh cancellable fetch through HttpAdapter; leaving the page cancels it. A failed or
 * null result shows the error frame, an empty one shows the no-records frame, and otherwise the
 * orders fill the list. A row button opens that order's details by Id.
 */
using Jarvis.Connections.Http;
using QuabeRio.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuabeRio.Utils.Constantes;

namespace QuabeRio.Views.Pedidos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusPedidos : ContentPage
    {
        /// <summary>
        /// Replaced on every appearance, so OnDisappearing cancels only the latest fetch.
        /// </summary>
        CancellationTokenSource cancellation;
        Usuario usuario;

        public MeusPedidos(Usuario usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
        }

        protected override async void OnAppearing()
        {
            try
            {
                cancellation = new CancellationTokenSource();
                // Any exception from the fetch, cancellation included, goes to the catch and shows
                // the error frame.
                await Sincronizar(cancellation.Token);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                frameErro.IsVisible = true;
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (cancellation != null)
                cancellation.Cancel();
            base.OnDisappearing();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;

            if (button != null)
            {
                // Taps whose CommandParameter is not a Pedido do nothing.
                var pedido = button.CommandParameter as Pedido;

                if (pedido != null)
                    await Navigation.PushAsync(new DetalhesPedido(pedido.Id));
            }
        }

        private async Task Sincronizar(CancellationToken cancellation)
        {
            // Both frames are reset first so a frame from an earlier visit does not stay visible.
            frameErro.IsVisible = false;
            frameNenhumCadastro.IsVisible = false;
            indicador.IsRunning = true;

            var pedidos = await HttpAdapter.GetAsync<List<Pedido>>("https://api.example", GET_PEDIDOS(usuario.Id), cancellation, HttpAdapter.Token);

            if (pedidos == null)
                frameErro.IsVisible = true;
            else if (pedidos.Count == 0)
                frameNenhumCadastro.IsVisible = true;
            else
                list.ItemsSource = pedidos;

            indicador.IsRunning = false;
        }
    }
}
