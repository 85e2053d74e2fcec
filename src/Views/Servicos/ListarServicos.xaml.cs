/*
 * Lists one category's services and routes a tap by two user flags: purchases must be allowed,
 * then a finished registration opens scheduling, otherwise the user is offered to complete
 * registration. The pet id, user and category arrive through the constructor and are handed to the
 * pages pushed from here.
 */
using QuabeRio.Models;
using QuabeRio.Views.Usuarios;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Servicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListarServicos : ContentPage
    {
        private int pet_id;
        private Usuario usuario;
        private Categoria categoria;

        public ListarServicos(int pet_id, Usuario usuario, Categoria categoria)
        {
            InitializeComponent();

            this.pet_id = pet_id;
            this.usuario = usuario;
            this.categoria = categoria;

            // A null categoria throws here, before the list is bound.
            this.Title = categoria.Nome;

            list.ItemsSource = this.categoria.Servico;
        }

        /// <summary>
        /// Clearing the selection keeps no row highlighted; tap handling is in OnItemTapped.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var servico = e.Item as Servico;

            if (servico != null)
            {
                // Only the value 1 allows buying; any other value shows the coverage notice.
                if (usuario.CompraPermitida == 1)
                {
                    // Only 0 means unfinished registration; any other value goes straight to
                    // scheduling.
                    if (usuario.CadastroConcluido == 0)
                    {
                        var confirm = await DisplayAlert(null, "Quase lá! Vamos completar o que falta?", "SIM", "NÃO");

                        // Answering NÃO leaves the user on this page.
                        if (confirm)
                            await Navigation.PushAsync(new ContinuarCadastro(usuario, this));
                    }
                    else
                    {
                        await Navigation.PushAsync(new AgendarServico(pet_id, usuario, servico, this));
                    }
                } else
                {
                    await DisplayAlert(null, "Ooops! Em seu CEP ainda não tem atendimento. Manda uma mensagem pra gente (11 90000-0000)! Faremos o possível para te atender! 🙂", "OK");
                }
            }
        }

        /// <summary>
        /// The cart page receives only the user, not the pet or category.
        /// </summary>
        async void ToolbarItem_Activated(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Carrinho(usuario));
        }
    }
}
