/*
 * Loads and lists one client's bookings for a single date. Each time the page appears, a fresh
 * cancellation source is made and Sincronizar fetches a list of Agenda entries for the date and
 * the user's Id over HTTP. The result goes into the list view, or the error frame is shown.
 * Leaving the page cancels that token, which stops a request still in flight.
 */
using Jarvis.Connections.Http;
using QuabeRio.Enums;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pedidos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorarioCliente : ContentPage
    {
        CancellationTokenSource cancellation;

        Usuario usuario;

        DateTime data;

        public HorarioCliente(Usuario usuario, DateTime data)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.data = data;
            // The title shows the date as day/month/year.
            Title = data.ToString("dd/MM/yyyy");
        }

        protected async override void OnAppearing()
        {
            try
            {
                cancellation = new CancellationTokenSource();
                await Sincronizar(cancellation.Token);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);

                // Any exception from the load is caught here and shows the error frame instead of
                // propagating out of the async void handler.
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
        /// Clearing the selection as soon as it is set stops a tapped row from staying highlighted.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async Task Sincronizar(CancellationToken cancellation)
        {
            frameErro.IsVisible = false;
            indicador.IsRunning = true;

            var response = await HttpAdapter.GetAsync<List<Agenda>>(
                    "https://api.example",
                    Constantes.GET_HORARIOS_AGENDA(data, usuario.Id),
                    cancellation,
                    HttpAdapter.Token
            );

            // A null response counts as a failure, and the list keeps whatever items it already
            // had.
            if (response == null)
            {
                frameErro.IsVisible = true;
            }
            else
            {
                list.ItemsSource = response;
            }

            indicador.IsRunning = false;
        }

        class Agenda
        {
            public string Servico { get; set; }

            public int Tipo { get; set; }

            public DateTime Horario { get; set; }

            public string Pet { get; set; }

            /// <summary>
            /// Hotel bookings show only the service name. Others add the time, so Servico "X" at
            /// 14:30 gives "X às 14:30".
            /// </summary>
            public string Descricao
            {
                get
                {
                    if (Tipo == (int)EServicos.HOTEL)
                    {
                        return Servico;
                    }

                    return $"{Servico} às {Horario.ToString("HH:mm")}";
                }
            }
        }
    }
}
