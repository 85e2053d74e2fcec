/*
 * Loads the service categories that match the pet's type and classification and shows them in a
 * list, with separate frames for failure and for an empty result. Each appearance starts a fresh
 * load under a new cancellation source, and disappearing cancels it. Tapping a category opens its
 * services for this pet and user, and the toolbar item opens the cart.
 */
using QuabeRio.Models;
using QuabeRio.Utils;
using Jarvis.Connections.Http;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Servicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListarCategorias : ContentPage
    {
        /// <summary>
        /// Recreated on every appearance; cancelled when the page disappears. The token is passed
        /// to Sincronizar, which forwards it to the HTTP call.
        /// </summary>
        private CancellationTokenSource cancellation;

        private Usuario usuario;
        private Pet pet;

        public ListarCategorias(Usuario usuario, Pet pet)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.pet = pet;
        }

        /// <summary>
        /// As an async void override, any exception thrown by Sincronizar is caught here, where the
        /// error frame is shown and the indicator stopped; base.OnAppearing runs only after the
        /// load ends either way.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                // A new source is needed each time because a cancelled source cannot be reset.
                cancellation = new CancellationTokenSource();
                await Sincronizar(cancellation.Token);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                frameErro.IsVisible = true;
                indicador.IsRunning = false;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (cancellation != null)
                cancellation.Cancel();

            base.OnDisappearing();
        }

        /// <summary>
        /// Clearing the selection leaves no row highlighted; navigation is handled by the tap
        /// event.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // An item that is not a Categoria becomes null and the tap is ignored.
            Categoria categoria = e.Item as Categoria;
            if (categoria != null)
                await Navigation.PushAsync(new ListarServicos(pet.Id, usuario, categoria));
        }

        async void ToolbarItem_Activated(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Carrinho(usuario));
        }

        async Task Sincronizar(CancellationToken cancellation)
        {
            // Both frames are hidden first so a reload does not keep a state from the previous
            // appearance.
            frameErro.IsVisible = false;
            frameNenhumCadastro.IsVisible = false;
            indicador.IsRunning = true;

            List<Categoria> categorias = await HttpAdapter.GetAsync<List<Categoria>>("https://api.example",
                Constantes.GET_TODOS_SERVICOS_ENQUADRAMENTO(pet.TipoPet, pet.Enquadramento),
                cancellation,
                HttpAdapter.Token);

            // A null result counts as failure and an empty list as no records; only a non-empty
            // list is bound. If GetAsync throws, the indicator is stopped by the catch in
            // OnAppearing instead.
            if (categorias == null)
                frameErro.IsVisible = true;
            else if (categorias.Count == 0)
                frameNenhumCadastro.IsVisible = true;
            else
                list.ItemsSource = categorias;

            indicador.IsRunning = false;
        }
    }
}
