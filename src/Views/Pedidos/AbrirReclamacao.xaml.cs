/*
 * Page for filing a complaint on a purchase order. The button handler checks that the complaint
 * text is filled in, sends it with the order's Id in an authenticated PUT, and closes the page on
 * success.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pedidos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AbrirReclamacao : ContentPage
    {
        /// <summary>
        /// Set by the constructor; only its Id is used, to build the request.
        /// </summary>
        private PedidoCompra pedido;

        public AbrirReclamacao(PedidoCompra pedido)
        {
            InitializeComponent();

            this.pedido = pedido;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // Returns before any network call when the text fails the check.
            if (!Validar.StringNaoNula(textReclamacao.Text))
            {
                await DisplayAlert(null, "Nenhuma reclamação informada.", "OK");
                return;
            }

            UserDialogs.Instance.ShowLoading("Conectando...");

            var result = await HttpAdapter.PutAsync<bool>("https://api.example",
                Constantes.PUT_RECLAMACAO(pedido.Id, textReclamacao.Text), null, HttpAdapter.Token);

            // Hidden before the result alert so the loading overlay does not cover it.
            UserDialogs.Instance.HideLoading();

            if (result)
            {
                await DisplayAlert(null, "Reclamação registrada com sucesso.", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                // The page stays open with the text kept, so the user can resend it.
                await DisplayAlert(null, "Erro ao registrar a reclamação. Por favor, tente novamente.", "OK");
            }
        }
    }
}
