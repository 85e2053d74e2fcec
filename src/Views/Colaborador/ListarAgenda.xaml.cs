/*
 * Fetches a user's agenda of orders from the API whenever the page appears, then shows either an
 * empty-state frame or the filled list, or alerts and closes if the request returns null. Each
 * row's button opens that order's details, and the exit button clears the saved credentials and
 * swaps this page for the login page.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Helpers;
using QuabeRio.Models;
using QuabeRio.Utils;
using QuabeRio.Views.Usuarios;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace QuabeRio.Views.Colaborador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListarAgenda : ContentPage
    {
        private Usuario usuario;

        public ListarAgenda(Usuario usuario)
        {

            InitializeComponent();
            this.usuario = usuario;
        }

        /// <summary>
        /// Runs on every appearance, including when returning from DetalheAgenda, so the agenda is
        /// fetched again each time.
        /// </summary>
        protected async override void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading("Conectando...");

            var lista = await HttpAdapter.GetAsync<List<PedidoAgenda>>(
                                        "https://api.example",
                                        Constantes.GET_AGENDA(usuario.Id),
                                        HttpAdapter.Token);


            // Hidden before branching so the loading dialog does not stay over the alert or the
            // list.
            UserDialogs.Instance.HideLoading();

            if (lista != null)
            {

                // Both the empty-state frame and the repeater are set on every load, so after a
                // reload only one of the two shows.
                if (lista.Count == 0)
                    frame.IsVisible = true;
                else
                    frame.IsVisible = false;
                list.ItemsSource = lista;
            }
            else
            {
                // A null list is treated as a failed load, and the page pops only after the alert
                // is dismissed.
                await DisplayAlert(null, "Erro ao carregar a agenda. Por favor, tente novamente.", "OK");
                //fechar
                await Navigation.PopAsync();
            }

            base.OnAppearing();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var botao = sender as Button;
            if (botao != null)
            {
                var pedido = botao.CommandParameter as PedidoAgenda;
                if (pedido != null)
                    await Navigation.PushAsync(new DetalheAgenda(pedido.Id, usuario));
            }
        }

        private async void ButtonSair_Clicked(object sender, EventArgs e)
        {
            Settings.Email = null;
            Settings.Senha = null;

            //navegar...
            await Navigation.PushAsync(new Login());

            //remover esta página
            Navigation.RemovePage(this);
        }
    }
}
