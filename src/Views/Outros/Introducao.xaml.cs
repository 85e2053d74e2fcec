/*
 * Introduction carousel page whose only action is a button that leads to the login screen. Its
 * view model serves as the binding context and is also kept in a field.
 */
using System;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Outros
{
    public partial class Introducao : ContentPage
    {
        IntroducaoViewModel _vm;
        public Introducao()
        {
            InitializeComponent();
            Title = "Introdução";
            BindingContext = _vm = new IntroducaoViewModel();
        }

        void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {

        }

        void Handle_Scrolled(object sender, ScrolledEventArgs e)
        {

        }

        /// <summary>
        /// The login page is pushed first and this page is removed after, so going back from login
        /// skips the introduction.
        /// </summary>
        async void ButtonLogin_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Usuarios.Login());
            Navigation.RemovePage(this);
        }


    }
}
