/*
 * Main menu page of the app: it shows nine fixed entries and opens other pages for the signed-in
 * user, passing that user to each one. On its first appearance, if the user's registration is
 * marked complete, it fetches orders that have no rating yet and opens one rating popup per order.
 * Taps are routed by each entry's Id, so the Id values in the list and the cases in OnItemTapped
 * must match. The toolbar item opens the cart.
 */
using System;
using System.Collections.Generic;
using Jarvis.Connections.Http;
using QuabeRio.Utils;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeRio.Views.Usuarios;
using QuabeRio.Views.Cartoes;
using Acr.UserDialogs;
using QuabeRio.Views.Pets;
using QuabeRio.Views.Servicos;
using QuabeRio.Helpers;
using Rg.Plugins.Popup.Extensions;
using QuabeRio.Views.Pedidos;
using QuabeRio.Models;

namespace QuabeRio.Views.Outros
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPrincipal : ContentPage
	{
        /// <summary>
        /// Starts true and is cleared after the first OnAppearing, so coming back to this page from
        /// a pushed page does not repeat the request or the popups.
        /// </summary>
        bool LOAD = true;

        class Menu
        {
            public int Id { get; set; }

            public string Url { get; set; }

            public string Nome { get; set; }
        }

        private Usuario usuario;

        /// <summary>
        /// Each entry's Id chooses the branch in OnItemTapped. Url and Nome are not read in this
        /// file.
        /// </summary>
        private List<Menu> menu = new List<Menu>
        {
            new Menu()
            {
                Id = 0,
                Url = "imagem_catalogo_servicos",
                Nome = "Serviços",
            },
            new Menu()
            {
                Id = 1,
                Url = "imagem_meus_pedidos",
                Nome = "Meus Pedidos",
            },
            new Menu()
            {
                Id = 2,
                Url = "imagem_reagendamento",
                Nome = "Preciso Remarcar",
            },
            new Menu()
            {
                Id = 3,
                Url = "imagem_informacoes_preferenciais",
                Nome = "Meu filhote gosta de...",
            },
            new Menu()
            {
                Id = 4,
                Url = "imagem_informacoes_cadastrais",
                Nome = "Meu cadastro e do meu Pet",
            },
            new Menu()
            {
                Id = 5,
                Url = "imagem_agenda",
                Nome = "Minha agenda",
            },
            new Menu()
            {
                Id = 6,
                Url = "imagem_pagamento",
                Nome = "Meus Cartões",
            },
            new Menu()
            {
                Id = 7,
                Url = "imagem_fale_conosco",
                Nome = "Fale com a Torsatec  ",
            },
            new Menu()
            {
                Id = 8,
                Url = "imagem_sair",
                Nome = "Sair",
            },
        };

        public MenuPrincipal(Usuario usuario)
        {
            InitializeComponent();

            this.usuario = usuario;

            list.ItemsSource = menu;
        }

        protected override async void OnAppearing()
		{
            if(LOAD == true)
            {
		// A value of zero means the registration is unfinished, and the pending-rating check is
		// skipped.
		if(usuario.CadastroConcluido != 0)
		{
                    UserDialogs.Instance.ShowLoading("Verificando pedidos...");
                    var pedidos = await HttpAdapter.GetAsync<List<PedidoAgenda>>("https://api.example", Constantes.GET_PEDIDOS_SEM_AVALIACAO(usuario.Id), HttpAdapter.Token);
                    UserDialogs.Instance.HideLoading();

                    // A null result shows no popups.
                    if(pedidos != null)
                    {
                        // One popup is pushed per returned order, in list order. For example, two
                        // unrated orders give two stacked popups.
                        foreach(var pedido in pedidos)
                        {
                            await Navigation.PushPopupAsync(new PopupAvaliacao(pedido));
                        }
                    }
                }

                // This is cleared even when the check was skipped, so the check runs at most once
                // for each page instance.
                LOAD = false;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Clearing the selection keeps the row from staying highlighted and lets the same row be
        /// tapped again. Setting it to null raises this event again, which only clears the
        /// selection once more.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; 
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var menu = e.Item as Menu;
            if (menu == null)
                return;

            // If the registration is unfinished, the "Meu cadastro" entry only offers to finish it
            // and then returns whatever the answer. Users with a finished registration get the
            // action sheet in case 4 instead.
            if(menu.Id == 4 && usuario.CadastroConcluido == 0)
            {
                if(await DisplayAlert(null, "É necessário concluir o seu cadastrado com as informações necessárias. Deseja fazer isso agora?", "SIM", "NÃO"))
                {
                    await Navigation.PushAsync(new ContinuarCadastro(usuario, this));
                }
                return;
            }

            // Ids match the menu list above.
            switch (menu.Id)
            {
                case 0:
                    // The branch depends on how many pets the user has. With none, the user
                    // confirms first, then the pet list is pushed under the new-pet form, so going
                    // back from the form lands on the list. With one, that pet goes straight to
                    // the categories page. With two or more, the user picks from the pet list.
                    switch (usuario.Pet.Count)
                    {
                        case 0:
                            if(!await DisplayAlert(null, "Antes de continuar, fala pra gente sobre seu(s) filhote(s)?", "SIM", "NÃO")) return;
                            await Navigation.PushAsync(new MeusPets(usuario, false, false));
                            await Navigation.PushAsync(new CadastrarPet(usuario, null));
                            break;
                        case 1:
                            await Navigation.PushAsync(new ListarCategorias(usuario, usuario.Pet.First()));
                            break;
                        default:
                            await Navigation.PushAsync(new MeusPets(usuario, true, false));
                            break;
                    }
                    break;

                case 1:
                    await Navigation.PushAsync(new MeusPedidos(usuario));
                    break;

                case 2:
                    await Navigation.PushAsync(new Servicos.Reagendamento(usuario));
                    break;

                case 3:
                    await Navigation.PushAsync(new QuabeRio.Views.Pets.MeusPets(usuario, false, false));
                    break;

                case 4:
                    
                    // The chosen button's text is returned and matched by exact string, so the
                    // labels here must equal the case strings below. Cancelling gives a value that
                    // matches no case, so nothing opens.
                    var action = await DisplayActionSheet("Opções", null, "Cancelar", "Meu cadastro", "Cadastro do Pet");

                    switch(action)
                    {
                        case "Meu cadastro":
                            await Navigation.PushAsync(new InformacoesPessoais(usuario));
                            break;

                        case "Cadastro do Pet":
                            // This second sheet works the same way, and its labels must also match
                            // the cases that follow.
                            var actionPet = await DisplayActionSheet("Opções", null, "Cancelar", "Cadastrar novo Pet", "Editar meu Pet");
                            
                            switch (actionPet)
                            {
                                case "Cadastrar novo Pet":
                                    await Navigation.PushAsync(new CadastrarPet(usuario, null));
                                    break;
                                case "Editar meu Pet":
                                    await Navigation.PushAsync(new MeusPets(usuario, false, true));
                                    break;
                            }

                            break;
                    }
                    break;

                case 5:
                    await Navigation.PushAsync(new AgendaCliente(usuario));
                    break;

                case 6:
                    await Navigation.PushAsync(new MeusCartoes(usuario));
                    break;

                case 7:
                    await Navigation.PushAsync(new FaleConosco(usuario));
                    break;

                case 8:

                    // The stored credentials are cleared before the login screen is shown.
                    Settings.Email = null;
                    Settings.Senha = null;

                    await Navigation.PushAsync(new Login());
                    // Login is pushed before this page is removed, so the stack is never empty and
                    // going back from Login cannot return to the menu.
                    Navigation.RemovePage(this);
                    break;
            }
        }

        async void ToolbarItem_Activated(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Carrinho(usuario));
        }
    }
}
