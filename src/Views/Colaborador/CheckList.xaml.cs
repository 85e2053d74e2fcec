/*
 * A Xamarin.Forms page that loads a scheduled service's checklist from the API, lets the worker
 * tick items by tapping them, and finishes the service once every item is accepted and the user
 * confirms. The two constructor ids are kept in fields and used for both the load and the finish
 * requests. The loaded list backs the ListView and is also what the finish button checks.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Colaborador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckList : ContentPage
    {
        List<Checklist> checklists;
        int pedido_agenda_id;
        int usuario_id;

        public CheckList(int pedido_agenda_id, int usuario_id)
        {
            InitializeComponent();

            this.pedido_agenda_id = pedido_agenda_id;
            this.usuario_id = usuario_id;
        }

        protected async override void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading("Carregando checklist...");

            // This runs on every appearance, so the list is fetched again and reassigned each
            // time, dropping earlier taps.
            checklists = await HttpAdapter.GetAsync<List<Checklist>>("https://api.example", Constantes.GET_CHECKLISTS(pedido_agenda_id), HttpAdapter.Token);

            UserDialogs.Instance.HideLoading();

            // A null result counts as a failed load: the page alerts and closes itself, and
            // base.OnAppearing is skipped on that path.
            if (checklists != null)
            {
                list.ItemsSource = checklists;
            }
            else
            {
                await DisplayAlert(null, "Erro ao carregar o checklist. Por favor, tente novamente.", "OK");
                await Navigation.PopAsync();
                return;
            }

            await DisplayAlert(null, "Verifique se todos os itens do checklist estão de acordo antes de finalizar o serviço.", "OK");

            base.OnAppearing();
        }

        /// <summary>
        /// The selection is cleared so rows don't stay highlighted; toggling is handled in
        /// OnItemTapped.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is Checklist checklist)
            {
                // Each tap flips the flag, so a second tap undoes the first.
                checklist.Aceito = !checklist.Aceito;
            }
        }

        async void ButtonFinalizar_Clicked(object sender, EventArgs e)
        {
            // An empty list passes this check and goes straight to the confirmation prompt.
            foreach (var checklist in checklists)
            {
                if (!checklist.Aceito)
                {
                    await DisplayAlert(null, "Verifique se todos os itens do checklist estão de acordo antes de finalizar o serviço.", "OK");
                    return;
                }
            }

            if (await DisplayAlert(null, "Você confirma que todos os itens do checklist estão de acordo?", "SIM", "NÃO"))
            {
                UserDialogs.Instance.ShowLoading("Atualizando status...");

                // The PUT sends no body. Only a true result counts as success; otherwise the user
                // stays on this page and can retry.
                bool retorno = await HttpAdapter.PutAsync<bool>("https://api.example", Constantes.PUT_FINALIZAR_SERVICO(pedido_agenda_id, usuario_id), null, HttpAdapter.Token);

                UserDialogs.Instance.HideLoading();

                if (retorno)
                {
                    await DisplayAlert(null, "Serviço finalizado com sucesso.", "OK");
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    await DisplayAlert(null, "Não foi possível finalizar o serviço. Por favor, tente novamente.", "OK");
                }
            }
        }
    }
}
