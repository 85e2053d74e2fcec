/*
 * Shows a user's saved cards in a list, fetched from the server each time the page appears, and
 * lets the user add or delete cards. OnAppearing creates a fresh cancellation source and runs
 * Sincronizar, which sets the loading indicator and the error and empty-state frames around the
 * fetch. OnDisappearing cancels whichever source is current. Deleting starts from a context-menu
 * item that asks for confirmation. Deletar then calls the server and removes the card from the
 * observable collection bound to the list, so the row disappears without a reload.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Jarvis.Connections.Http;
using Newtonsoft.Json;
using QuabeRio.Models;
using QuabeRio.Utils;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Cartoes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusCartoes : ContentPage
    {
        /// <summary>
        /// Replaced by OnAppearing and by each confirmed delete, so OnDisappearing cancels only the
        /// most recently created source.
        /// </summary>
        CancellationTokenSource cancellation;
        /// <summary>
        /// Set as the list's item source, so removing an entry here also removes its row from the
        /// screen.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<CartaoPagarMe> cartoes;
        Usuario usuario;
        public MeusCartoes(Usuario usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
        }

        /// <summary>
        /// Runs the fetch before calling the base method. Any exception from the fetch, including
        /// one caused by cancellation, hides the indicator and shows the error frame instead of the
        /// list.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                cancellation = new CancellationTokenSource();
                await Sincronizar(cancellation.Token);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
                indicador.IsRunning = false;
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

        async void ToolbarItem_Activated(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new CadastrarCartao(usuario));
        }

        /// <summary>
        /// Clearing the selection keeps rows from staying highlighted and lets the same row be
        /// tapped again.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Acts only when the sender is a context-menu item whose CommandParameter is a
        /// CartaoPagarMe; any other sender or parameter does nothing.
        /// </summary>
        async void Deletar_Clicked(object sender, System.EventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem menuItem = ((MenuItem)sender);
                if (menuItem != null)
                {
                    var item = menuItem.CommandParameter;
                    if (item is CartaoPagarMe)
                    {
                        CartaoPagarMe cartao = (CartaoPagarMe)item;
                        if (await DisplayAlert(null, "Deseja deletar este cartão?", "SIM", "NÃO"))
                        {
                            try
                            {
                                cancellation = new CancellationTokenSource();
                                await Deletar(cartao, cancellation.Token);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                                frameErro.IsVisible = true;
                                indicador.IsRunning = false;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Hides both frames before fetching, so an earlier error or empty state does not linger
        /// after a successful reload. The token comes from the caller, so leaving the page
        /// mid-request aborts the fetch.
        /// </summary>
        async Task Sincronizar(CancellationToken cancellation)
        {
            frameErro.IsVisible = false;
            frameNenhumCadastro.IsVisible = false;
            indicador.IsVisible = true;
            indicador.IsRunning = true;
            List<CartaoPagarMe> cartoesResponse = await HttpAdapter.GetAsync<List<CartaoPagarMe>>("https://api.example", Constantes.GET_CARTOES(usuario.Id), cancellation, HttpAdapter.Token);
            cartoes = new System.Collections.ObjectModel.ObservableCollection<CartaoPagarMe>(cartoesResponse);
            if (cartoes == null)
            {
                frameErro.IsVisible = true;
            }
            else
            {
                // An empty result shows the empty-state frame and leaves the list's item source as
                // it was.
                if(cartoes.Count == 0)
                {
                    frameNenhumCadastro.IsVisible = true;
                }
                else
                {
                    list.ItemsSource = cartoes;
                }
            }
            
            // Skipped when the fetch throws, so OnAppearing's catch stops the indicator itself.
            indicador.IsRunning = false;
        }

        /// <summary>
        /// Treats a true response as success. On false, the card stays in the list and the error
        /// frame is shown instead.
        /// </summary>
        async Task Deletar(CartaoPagarMe cartao, CancellationToken cancellation)
        {
            indicador.IsRunning = true;
            var deletado = await HttpAdapter.DeleteAsync<bool>("https://api.example", Constantes.DELETE_CARTAO(cartao.Id), null, cancellation, HttpAdapter.Token);
            if (deletado)
            {
                // The row disappears at once through the binding. When this removes the last card,
                // the empty-state frame is shown.
                cartoes.Remove(cartao);
                indicador.IsRunning = false;
                if (cartoes.Count == 0)
                {
                    frameNenhumCadastro.IsVisible = true;
                }
            }
            else
            {
                frameErro.IsVisible = true;
                // The error frame stays up for 3 seconds; leaving the page cancels the wait with
                // an exception, which Deletar_Clicked catches; it stops the indicator and the next
                // appearance clears the error frame.
                await Task.Delay(3000, cancellation);
                indicador.IsRunning = false;
                frameErro.IsVisible = false;
            }
        }
    }
}
