/*
 * Fetches the given user's evaluations over HTTP each time the page appears, showing a loading
 * dialog meanwhile. A non-empty result fills the list, count and average score. An empty result
 * reveals the frame instead. A null result shows an error alert and pops the page.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Colaborador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Avaliacoes : ContentPage
    {
        #region Atributos

        /// <summary>
        /// Set once by the constructor; its Id selects which evaluations are fetched.
        /// </summary>
        private Usuario usuario;

        #endregion

        #region Construtor

        public Avaliacoes(Usuario usuario)
        {
            this.InitializeComponent();
            this.usuario = usuario;
        }

        #endregion

        #region Métodos
		
        protected async override void OnAppearing()
        {
			UserDialogs.Instance.ShowLoading("Conectando...");

            var avaliacoes = await HttpAdapter.GetAsync<List<Avaliacao>>("https://api.example", Constantes.GET_AVALIACOES(this.usuario.Id), HttpAdapter.Token);
			
			// Hidden before branching, so the overlay is gone whichever outcome follows.
			UserDialogs.Instance.HideLoading();
			
			if (avaliacoes != null)
			{
				if (avaliacoes.Count == 0)
				{
					this.frame.IsVisible = true;
				}
				else
				{
					this.list.ItemsSource = avaliacoes;
					this.textTotalAvaliacoes.Text = $"Total de avaliações: {avaliacoes.Count}";
					// The else branch guarantees Count > 0, and the cast avoids integer division:
					// notes 4, 5 and 5 give 14 / 3.0, shown as "4.67".
					this.textMediaAvaliacoes.Text = $"Pontuação média: {((double)avaliacoes.Sum(x => x.Nota) / avaliacoes.Count).ToString("F2")}";
				}
			}
			else
            {
                await DisplayAlert(null, $"Erro ao carregar as avaliações. Por favor, tente novamente.", "OK");
                await Navigation.PopAsync();
            }
			
            base.OnAppearing();
        }

        #endregion

        /// <summary>
        /// Shape the response is deserialized into; Nota feeds the average.
        /// </summary>
        private class Avaliacao
        {
            public int Id { get; set; }
            public string Image { get; set; }
            public string ServicoDescricao { get; set; }
            public int Nota { get; set; }
        }
    }
}
