/*
 * Shows the user's pets in a list, loaded from the server each time the page appears. A tapped pet
 * leads to one of three pages, chosen by the constructor flags. A context menu item deletes a pet
 * after confirmation. The shared collection and the user's Pet list are updated together after
 * each load and each delete. A CancellationTokenSource is created for each request and cancelled
 * when the page disappears.
 */
using QuabeRio.Models;
using QuabeRio.Utils;
using QuabeRio.Views.Servicos;
using Jarvis.Connections.Http;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pets
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeusPets : ContentPage
	{
		/// <summary>
		/// Replaced by each load and each delete, so OnDisappearing cancels only the most recent
		/// request.
		/// </summary>
		CancellationTokenSource cancellation;
		/// <summary>
		/// Filled by Sincronizar and shared with Deletar. Once it is the ItemsSource, pets that
		/// Deletar removes also leave the displayed list.
		/// </summary>
		ObservableCollection<Pet> pets;

        Usuario usuario;

        bool escolher_pet;
        bool editar_pet;

        /// <summary>
        /// The flags decide what a tap does. When both are true, escolher_pet is checked first and
        /// wins.
        /// </summary>
        public MeusPets(Usuario usuario, bool escolher_pet = false, bool editar_pet = false)
        {
            InitializeComponent();

            this.usuario = usuario;
            this.escolher_pet = escolher_pet; 
            this.editar_pet = editar_pet;
        }

        /// <summary>
        /// Reloads on every appearance. Any exception from the request or the list building ends in
        /// the catch, which hides the indicator and shows the error frame.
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

        /// <summary>
        /// Clears the selection so no row stays highlighted. Navigation is handled in OnItemTapped.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if(e.Item is Pet pet)
            {
                if (escolher_pet)
                {
                    await Navigation.PushAsync(new ListarCategorias(usuario, pet));
                    // The page is removed after the push, so going back from the category list
                    // skips it.
                    Navigation.RemovePage(this);
                }
                else if (editar_pet)
                {
                    await Navigation.PushAsync(new CadastrarPet(usuario, pet));
                }
                else
                {
                    await Navigation.PushAsync(new CadastrarPreferencias(pet));
                }
            }
        }

        async void Deletar_Clicked(object sender, EventArgs e)
        {
            // A delete starts only from a menu item whose CommandParameter is a Pet, and only
            // after the user answers SIM.
            if (sender is MenuItem item && item.CommandParameter is Pet pet)
            {
                var response = await DisplayAlert(null, "Deseja deletar este PET?", "SIM", "NÃO");
                if (response)
                {
                    try
                    {
                        cancellation = new CancellationTokenSource();
                        await Deletar(pet, cancellation.Token);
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
        /// <summary>
        /// Hides both status frames first, so only the outcome of this load is shown.
        /// </summary>
        private async Task Sincronizar(CancellationToken cancellation)
        {
            frameErro.IsVisible = false;
            frameNenhumCadastro.IsVisible = false;

            indicador.IsRunning = true;
            // Requests the pets of usuario.Id with the shared HttpAdapter.Token. The request stops
            // with an exception if the token is cancelled.
            var lista = await HttpAdapter.GetAsync<List<Pet>>(
                "https://api.example", 
                Constantes.GET_PETS(usuario.Id), 
                cancellation, 
                HttpAdapter.Token);

            pets = new ObservableCollection<Pet>(lista);

            if (pets == null)
            {
                frameErro.IsVisible = true;
            }
            else if(pets.Count == 0)
            {
                frameNenhumCadastro.IsVisible = true;
            }
            else
            {
                list.ItemsSource = pets;

                // Keeps the user's Pet list in step with the displayed collection by storing a
                // copy of it.
                usuario.Pet = pets.ToList();
            }
            indicador.IsRunning = false;
        }


        private async Task Deletar(Pet pet, CancellationToken cancellation)
        {
            indicador.IsRunning = true;
            var response = await HttpAdapter.DeleteAsync<bool>(
                "https://api.example", 
                Constantes.DELETE_PET(pet.Id), 
                null,
                cancellation, 
                HttpAdapter.Token);

            // The pet is removed locally only when the server returns true. If the last pet is
            // removed, the count becomes 0 and the empty frame appears.
            if (response)
            {
                pets.Remove(pet);
                usuario.Pet = pets.ToList();

                indicador.IsRunning = false;
                if (pets.Count == 0)
                {
                    frameNenhumCadastro.IsVisible = true;
                }
            }
            else
            {
                frameErro.IsVisible = true;

                // Keeps the error frame up for three seconds, during which the list stays hidden
                // because the indicator is still running. Cancelling the token throws here and
                // skips the reset below; Deletar_Clicked's catch then stops the indicator.
                await Task.Delay(3000, cancellation);
                indicador.IsRunning = false;
                frameErro.IsVisible = false;
            }
        }
	}
}
