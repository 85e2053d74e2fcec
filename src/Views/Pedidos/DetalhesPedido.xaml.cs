/*
 * Shows the details of one order, fetched again each time the page appears. OnAppearing creates a
 * cancellation source and awaits Sincronizar, which resets the error and empty frames, starts the
 * indicator, loads the order list, builds a date string for each scheduling entry and binds the
 * list. OnDisappearing cancels that source so a pending fetch stops when the user leaves. The
 * list's buttons carry a PedidoCompra as CommandParameter and open either rating popups or the
 * complaint page.
 */
using Jarvis.Connections.Http;
using Jarvis.Utils;
using QuabeRio.Enums;
using QuabeRio.Models;
using QuabeRio.Utils;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pedidos
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class DetalhesPedido : ContentPage
    {
        /// <summary>
        /// Replaced on every appearance and cancelled on disappearing, so only the latest source is
        /// cancelled.
        /// </summary>
        CancellationTokenSource cancellation;

        /// <summary>
        /// Order id from the constructor, used to build the request path on each sync.
        /// </summary>
        int pedido_id;

        public DetalhesPedido (int pedido_id)
        {
            InitializeComponent ();

            this.pedido_id = pedido_id;
        }

        protected async override void OnAppearing()
        {
            try
            {
                this.cancellation = new CancellationTokenSource();

                await this.Sincronizar (cancellation.Token);
            }
            catch(Exception ex)
            {
                // Any exception from Sincronizar skips its final step, so the error frame and
                // indicator are handled here instead.
                Console.WriteLine(ex.Message);

                frameErro.IsVisible = true;
                indicador.IsRunning = false;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Null only if the page disappears before it has ever appeared.
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        private async void Button_Avaliar(object sender, EventArgs e)
        {
            if (sender is Button btn)
            {
                if (btn.CommandParameter is PedidoCompra pedidoCompra)
                {
                    // One popup is pushed per entry with SemAvaliacao true; with three entries,
                    // two unrated, two popups are pushed in turn.
                    var pedidosNaoAvaliados = pedidoCompra.PedidoAgenda.Where(x => x.SemAvaliacao).ToList();

                    foreach (var pedidoNaoAvaliado in pedidosNaoAvaliados)
                    {
                        await this.Navigation.PushPopupAsync(new PopupAvaliacao(pedidoNaoAvaliado));
                    }
                }
            }
        }

        private async void Button_AbrirReclamacao(object sender, EventArgs e)
        {
            if(sender is Button button)
            {
                if(button.CommandParameter is PedidoCompra pedidoCompra)
                {
                    await this.Navigation.PushAsync(new AbrirReclamacao(pedidoCompra));
                }
            }
        }

        async Task Sincronizar(CancellationToken cancellation)
        {
            this.frameErro.IsVisible = false;
            this.frameNenhumCadastro.IsVisible = false;

            this.indicador.IsRunning = true;

            // A null result is treated as a failed request and an empty list as an order with
            // nothing to show; in both cases the list's ItemsSource is left unchanged.
            var pedidoCompra = await HttpAdapter.GetAsync<List<PedidoCompra>>("https://api.example", Constantes.GET_DETALHES_PEDIDO(pedido_id), cancellation, HttpAdapter.Token);

            if(pedidoCompra == null)
            {
                this.frameErro.IsVisible = true;
            }
            else if(pedidoCompra.Count == 0)
            {
                this.frameNenhumCadastro.IsVisible = true;
            }
            else
            {
                foreach (var pedido in pedidoCompra)
                {
                    // Hotel orders show only the date, as "Data: dd/MM/yyyy"; other services add
                    // the time, as "Data: dd/MM/yyyy às HH:mm".
                    if(pedido.TipoServico == (int)EServicos.HOTEL)
                    {
                        foreach (var pedidoAgendamento in pedido.PedidoAgenda)
                        {
                            pedidoAgendamento.DataServico = "Data: " + pedidoAgendamento.DataInicial.Value.ToString("dd/MM/yyyy");
                        }
                    }
                    else
                    {
                        foreach (var pedidoAgendamento in pedido.PedidoAgenda)
                        {
                            pedidoAgendamento.DataServico = "Data: " + pedidoAgendamento.DataInicial.Value.ToString("dd/MM/yyyy") + " às " + pedidoAgendamento.DataInicial.Value.ToString("HH:mm");
                        }
                    }
                }

                // Bound only after every DataServico string is set, so the rows show their date
                // text.
                this.list.ItemsSource = pedidoCompra;
            }

            // Reached for null, empty and filled results alike.
            this.indicador.IsRunning = false;
        }
    }
}
