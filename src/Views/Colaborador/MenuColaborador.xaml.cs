/*
 * Shows a collaborator's menu as a list of six fixed entries and opens a page for each tapped
 * entry, passing along the user given at construction. The constructor binds the entry list to the
 * list view. Tapping an entry switches on its Id to push the matching page, and the selection
 * handler clears the highlight. The last entry clears the stored Email and Senha, opens the login
 * page and takes this menu off the navigation stack.
 */
using System;
using System.Collections.Generic;
using QuabeRio.Helpers;
using QuabeRio.Views.Usuarios;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Colaborador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuColaborador : ContentPage
    {
        private readonly Models.Usuario usuario;

        class Menu
        {
            public int Id { get; set; }
            public string Url { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// Each Id must match a case label in OnItemTapped, since routing goes by Id and not by
        /// position or Nome.
        /// </summary>
        private List<Menu> menu = new List<Menu>
        {
            new Menu() { Id = 0, Url = "imagem_agenda_colaborador", Nome = "Atendimentos previstos" },
            new Menu() { Id = 1, Url = "imagem_avaliacoes", Nome = "Avaliações" },
            new Menu() { Id = 2, Url = "imagem_participacao_resultado", Nome = "Recebíveis" },
            new Menu() { Id = 3, Url = "imagem_informacoes_cadastrais", Nome = "Informações Cadastrais" },
            new Menu() { Id = 4, Url = "imagem_termo", Nome = "Termo de Parceria" },
            new Menu() { Id = 5, Url = "imagem_sair", Nome = "Sair" },
        };

        public MenuColaborador(Models.Usuario usuario)
		{
			InitializeComponent();
            
			// Kept so it can be handed to every page pushed from here except Login.
			this.usuario = usuario;
			list.ItemsSource = menu;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The as cast yields null for any item that is not a Menu, and such taps are ignored.
            var data = e.Item as Menu;

            if (data != null)
            {
                switch (data.Id)
                {
                    case 0:
                        await Navigation.PushAsync(new ListarAgenda(usuario));
                        break;
                    case 1:
                        await Navigation.PushAsync(new Avaliacoes(usuario));
                        break;
                    case 2:
                        await Navigation.PushAsync(new Participacoes(usuario));
                        break;
                    case 3:
                        await Navigation.PushAsync(new InformacoesPessoaisColaborador(usuario));
                        break;
                    case 4:
                        await Navigation.PushAsync(new TermoParceria(usuario));
                        break;
                    case 5:
                        Settings.Email = null;
                        Settings.Senha = null;
                        await Navigation.PushAsync(new Login());
                        // Removing this page after pushing Login means going back from Login
                        // cannot return to this menu.
                        Navigation.RemovePage(this);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
