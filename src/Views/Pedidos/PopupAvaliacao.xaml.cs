/*
 * Shows a service order's description and date, sends the rating chosen on the rating bar with an
 * authenticated PUT, and on success records the rating on the same order object and closes the
 * popup; on failure it stays open so the user can retry.
 */
using System;
using Acr.UserDialogs;
using Jarvis.Components.Xamarin.Forms.Views;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pedidos
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupAvaliacao : Rg.Plugins.Popup.Pages.PopupPage
	{
		private PedidoAgenda pedido;

		public PopupAvaliacao (PedidoAgenda pedido)
		{
			InitializeComponent ();

			this.pedido = pedido;
			textServico.Text = "Descrição do serviço: " + pedido.ServicoDescricao;
			// DataInicial is nullable, so a missing date leaves the label with only its prefix.
			textData.Text = "Data do serviço: " + pedido.DataInicial?.ToString("dd/MM/yyyy");
		}

		async void Button_Clicked(object sender, EventArgs e)
		{
			UserDialogs.Instance.ShowLoading("Enviando...");
			bool result = await HttpAdapter.PutAsync<bool>
				("https://api.example",
				 Constantes.PUT_AVALIACAO(pedido.Id, ratingBar.Value),
				 null, HttpAdapter.Token);
			UserDialogs.Instance.HideLoading();
			
			if (result)
			{
				pedido.Avaliacao = ratingBar.Value;
				// SemAvaliacao becomes true only when the rating bar value was null.
				pedido.SemAvaliacao = !pedido.Avaliacao.HasValue;

				await DisplayAlert(null, "Avaliação enviada com sucesso.", "OK");
				await this.Navigation.PopPopupAsync();
			}
			else
			{
				await DisplayAlert(null, "Não foi possível enviar a avaliação. Verifique sua conexão com a internet e tente novamente.", "OK");
			}
		}
	}
}
