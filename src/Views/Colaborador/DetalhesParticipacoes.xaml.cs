/*
 * Lists a receivable's participations, each tagged with an image by service type, and titles the
 * page with its total.
 */
using System;
using QuabeRio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Colaborador
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesParticipacoes : ContentPage
    {
        private Recebivel recebivel;

        public DetalhesParticipacoes(Recebivel recebivel)
        {
            InitializeComponent();
            this.recebivel = recebivel;
            foreach (var x in recebivel.Participacoes)
            {
                // Case-insensitive, so "Banho" anywhere in the description picks img_banho, and
                // every other description gets img_tosa. Items of the passed model are changed in
                // place.
                if (x.ServicoDescricao.ToLower().Contains("banho"))
                {
                    x.Url = "img_banho";
                }
                else
                {
                    x.Url = "img_tosa";
                }
            }
            // Bound once every Url is set.
            this.list.ItemsSource = recebivel.Participacoes;
            Device.BeginInvokeOnMainThread(() => {
                Title = recebivel.Total;
            });
        }
    }
}
