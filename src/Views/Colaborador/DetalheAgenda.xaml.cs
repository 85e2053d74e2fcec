/*
 * Shows a partner one booking, fetched by its id with HttpAdapter.Token and set as the page's
 * binding context, and drives its start and finish. Starting sends a PUT with the booking id and
 * this user's id, and on a true reply fetches the booking again so the bound status moves on.
 * Finishing only opens the checklist page with the same two ids. A booking that cannot be fetched
 * makes the page alert and close itself.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Colaborador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalheAgenda : ContentPage
    {
        private int pedido_agenda_id;
        private Usuario usuario;

        public DetalheAgenda(int pedido_agenda_id, Usuario usuario)
        {
            InitializeComponent();

            this.pedido_agenda_id = pedido_agenda_id;
            this.usuario = usuario;
        }

        /// <summary>
        /// Runs on every appearance, so coming back from the checklist shows the current status.
        /// </summary>
        protected async override void OnAppearing()
        {
            // base.OnAppearing runs only once the fetch, and any alert and pop, have finished.
            await Sincronizar();

            base.OnAppearing();
        }

        /// <summary>
        /// The buttons follow StatusPedido, which raises no change itself, so the booking is
        /// loaded again and rebound instead of changed in place.
        /// </summary>
        private async Task Sincronizar()
        {
            UserDialogs.Instance.ShowLoading("Conectando...");

            var pedido = await HttpAdapter.GetAsync<PedidoAgenda>("https://api.example", Constantes.GET_DETALHE_AGENDA(pedido_agenda_id), HttpAdapter.Token);

            // The overlay is hidden before the result is checked, so it never sits over the alert.
            UserDialogs.Instance.HideLoading();

            if (pedido != null)
            {
                BindingContext = pedido;
            }
            else
            {
                await DisplayAlert(null, "Erro ao carregar o atendimento. Por favor, tente novamente.", "OK");
                await Navigation.PopAsync();
            }
        }

        private async void ButtonIniciar_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Atualizando status...");

            // The PUT carries no body; on false the bound booking stays as it was and only an
            // alert shows.
            bool retorno = await HttpAdapter.PutAsync<bool>("https://api.example", Constantes.PUT_INICIAR_SERVICO(pedido_agenda_id, usuario.Id), null, HttpAdapter.Token);

            UserDialogs.Instance.HideLoading();

            if (retorno)
                await Sincronizar();
            else
                await DisplayAlert(null, "Não foi possível iniciar o serviço. Por favor, tente novamente.", "OK");
        }

        private async void ButtonFinalizar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CheckList(pedido_agenda_id, usuario.Id));
        }
    }
}
