/*
 * Contact page where the signed-in user sends a compliment, suggestion, complaint or question.
 * Each time the page appears, the picker is filled with the four request types. On a button click,
 * the text and the chosen type are checked, then packed with the user's ids into a Solicitacao and
 * posted to the API while a loading dialog is shown. On success the page is popped; on failure it
 * stays open.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Outros
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaleConosco : ContentPage
    {
        /// <summary>
        /// Set by the constructor and read on each send, where its ReferenciaId and Id identify who
        /// made the request.
        /// </summary>
        private Usuario usuario;

        public FaleConosco(Usuario usuario)
        {
            InitializeComponent();

            this.usuario = usuario;
        }

        protected override void OnAppearing()
        {
            // The tipo codes 0 to 3 are what the API receives as the request type, and nome is
            // sent with it as the label.
            var items = new List<TipoSolicitacao> {
                new TipoSolicitacao { tipo = 0, nome = "Elogio" },
                new TipoSolicitacao { tipo = 1, nome = "Sugestão" },
                new TipoSolicitacao { tipo = 2, nome = "Reclamação" },
                new TipoSolicitacao { tipo = 3, nome = "Dúvida" },
            };
            pickerSolicitacao.ItemsSource = items;

            base.OnAppearing();
        }

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            if (sender is Button)
            {
                if (Validar.StringNaoNula(textSolicitacao.Text) == false)
                {
                    await DisplayAlert(null, "Nenhuma solicitação informada.", "OK");
                    return;
                }

                // SelectedIndex is -1 while no type has been picked.
                if (pickerSolicitacao.SelectedIndex == -1)
                {
                    await DisplayAlert(null, "Informe o tipo de solicitação.", "OK");
                    return;
                }

                // Both casts read the same selected item, which is always a TipoSolicitacao from
                // the list set in OnAppearing.
                var solicitacao = new Solicitacao()
                {
                    Tipo = (pickerSolicitacao.SelectedItem as TipoSolicitacao).tipo,
                    Nome = (pickerSolicitacao.SelectedItem as TipoSolicitacao).nome,
                    Descricao = textSolicitacao.Text,
                    ReferenciaId = usuario.ReferenciaId,
                    UsuarioId = usuario.Id
                };

                UserDialogs.Instance.ShowLoading("Enviando...");
                var ok = await HttpAdapter.PostAsync<bool>("https://api.example", "/api/solicitacoes/cadastrar", solicitacao, HttpAdapter.Token);
                UserDialogs.Instance.HideLoading();

                // A false result leaves the typed text in place so the user can retry.
                if (ok)
                {
                    await DisplayAlert(null, "Solicitação enviada com sucesso.", "OK");
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(null, "Erro ao enviar solicitação. Por favor, tente novamente.", "OK");
                }
            }
        }

        /// <summary>
        /// Picker item that pairs a request code with its label.
        /// </summary>
        private class TipoSolicitacao
        {
            public int tipo { get; set; }
            public string nome { get; set; }
        }
    }
}
