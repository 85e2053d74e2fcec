/*
 * Lists the given user's purchase orders with their booked appointments and lets the user move one
 * appointment to another date or time. Each time the page appears, Sincronizar loads the orders
 * and binds them to the list. Tapping an appointment's button runs Button_Clicked, which reads the
 * order's weekly availability and service type, asks for a date and checks it against that week.
 * Hotel services are then sent straight to the server at 08:00, while other services ask the
 * server for free times and let the user pick one. A successful reschedule reloads the list
 * through the same Sincronizar call, replacing the shared cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Enums;
using QuabeRio.Models;
using QuabeRio.Utils;
using Xamarin.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Servicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Reagendamento : ContentPage
    {
        /// <summary>
        /// Created anew before each Sincronizar call and cancelled in OnDisappearing. Its token
        /// reaches only the order-list request, not the requests made in Button_Clicked.
        /// </summary>
        private CancellationTokenSource cancellation;

        /// <summary>
        /// Its Id builds the order-list, date-check and slot-search URLs.
        /// </summary>
        private Usuario usuario;

        /// <summary>
        /// The user is only stored here, and no request is made until the page appears.
        /// </summary>
        public Reagendamento(Usuario usuario)
        {
            InitializeComponent();

            this.usuario = usuario;
        }

        /// <summary>
        /// Runs on every appearance, so returning to the page always reloads the list. A failure is
        /// caught here, because an exception in an async void method would otherwise go unobserved.
        /// The catch shows the error frame and stops the spinner that Sincronizar left running.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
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

        /// <summary>
        /// Cancels the token given to any list load still in flight. The null check covers a
        /// disappearance before OnAppearing has created a source.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Handles the per-item button, whose CommandParameter must be a PedidoAgenda; any other
        /// sender or parameter does nothing. Each failed check shows an alert and ends the flow.
        /// The order of checks is: availability fetch, date prompt, past date, weekday, server date
        /// check. After that, hotel orders are submitted at once, and other orders go through the
        /// time-slot picker.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var pedido = button.CommandParameter as PedidoAgenda;
                if (pedido != null)
                {
                    UserDialogs.Instance.ShowLoading("Buscando datas disponíveis...");
                    // Both lookups run under one loading dialog, and the service type decides
                    // later which branch is taken. Only the week is checked for null before going
                    // on.
                    var semana = await HttpAdapter.GetAsync<Semana>("https://api.example", Constantes.GET_SEMANA(pedido.PedidoCompraId), HttpAdapter.Token);
                    var tipo_servico = await HttpAdapter.GetAsync<int>("https://api.example", Constantes.GET_TIPO_SERVICO(pedido.PedidoCompraId), HttpAdapter.Token);
                    UserDialogs.Instance.HideLoading();

                    if (semana == null)
                    {
                        await DisplayAlert(null, "Erro ao buscar datas disponíveis. Por favor, tente novamente.", "OK");
                        return;
                    }

                    var date = await UserDialogs.Instance.DatePromptAsync();
                    if (!date.Ok)
                    {
                        return;
                    }

                    var data = date.SelectedDate;

                    // Compares calendar dates only, so any time on today still passes here. Today
                    // is refused later, after the slot list is fetched.
                    if (data.Date < DateTime.Now.Date)
                    {
                        await DisplayAlert(null, "Não há mais horários disponíveis para este dia.", "OK");
                        return;
                    }

                    // A zero in the week field for the chosen weekday means that day is closed,
                    // and any other value lets it through. All seven DayOfWeek values have a case,
                    // so no date skips the check.
                    switch (data.DayOfWeek)
                    {
                        case DayOfWeek.Sunday:
                            if (semana.Domingo == 0)
                            {
                                await DisplayAlert(null, "Este dia não está disponível.", "OK");
                                return;
                            }
                            break;
                        case DayOfWeek.Monday:
                            if (semana.Segunda == 0)
                            {
                                await DisplayAlert(null, "Este dia não está disponível.", "OK");
                                return;
                            }
                            break;
                        case DayOfWeek.Tuesday:
                            if (semana.Terca == 0)
                            {
                                await DisplayAlert(null, "Este dia não está disponível.", "OK");
                                return;
                            }
                            break;
                        case DayOfWeek.Wednesday:
                            if (semana.Quarta == 0)
                            {
                                await DisplayAlert(null, "Este dia não está disponível.", "OK");
                                return;
                            }
                            break;
                        case DayOfWeek.Thursday:
                            if (semana.Quinta == 0)
                            {
                                await DisplayAlert(null, "Este dia não está disponível.", "OK");
                                return;
                            }
                            break;
                        case DayOfWeek.Friday:
                            if (semana.Sexta == 0)
                            {
                                await DisplayAlert(null, "Este dia não está disponível.", "OK");
                                return;
                            }
                            break;
                        case DayOfWeek.Saturday:
                            if (semana.Sabado == 0)
                            {
                                await DisplayAlert(null, "Este dia não está disponível.", "OK");
                                return;
                            }
                            break;
                    }

                    UserDialogs.Instance.ShowLoading("Verificando data...");
                    // Asks the server to confirm the user can be served. A null result and a false
                    // sucesso are treated the same. The loading dialog stays open on success, and
                    // the next ShowLoading replaces its text.
                    var resultado = await HttpAdapter.GetAsync<Operacao>("https://api.example", string.Format("/api/servicos/verificarAtendimento/{0}", usuario.Id), HttpAdapter.Token);
                    if (resultado == null || !resultado.sucesso)
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert(null, "Este dia não está disponível.", "OK");
                        return;
                    }

                    // Hotel bookings have no time picker: the start is fixed at 08:00 on the
                    // chosen date, and the end is Periodo hours later. For example, Periodo 24
                    // gives 08:00 to 08:00 the next day.
                    if (tipo_servico == (int)EServicos.HOTEL)
                    {
                        var inicial = new DateTime(data.Year, data.Month, data.Day, 8, 0, 0, DateTimeKind.Utc);
                        // DateTime.Compare compares tick values only, so this 08:00 marked Utc is
                        // weighed against local Now as if both were the same clock. If that moment
                        // has already passed, the date is refused.
                        if (DateTime.Compare(inicial, DateTime.Now) <= 0)
                        {
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert(null, "Deve ser agendado para o próximo dia disponível.", "OK");
                            return;
                        }

                        // envia para o servidor
                        var reagendamento = new Models.Reagendamento()
                        {
                            Id = pedido.Id,
                            TipoServico = tipo_servico,
                            DataInicial = inicial,
                            DataFinal = inicial.AddHours(semana.Periodo)
                        };

                        UserDialogs.Instance.ShowLoading("Enviando...");
                        var resposta = await HttpAdapter.PutAsync<RespostaReagendamento>("https://api.example", Constantes.PUT_REAGENDAMENTO(pedido.Id), reagendamento, HttpAdapter.Token);
                        UserDialogs.Instance.HideLoading();

                        // Any value other than the three handled ones shows no message.
                        switch (resposta)
                        {
                            case RespostaReagendamento.NAO_DISPONIVEL:
                                {
                                    await DisplayAlert(null, "Este horário não está mais disponível.", "OK");
                                    break;
                                }
                            case RespostaReagendamento.ERRO:
                                {
                                    await DisplayAlert(null, "Erro ao reagendar o serviço. Por favor, tente novamente.", "OK");
                                    break;
                                }
                            case RespostaReagendamento.SUCESSO:
                                {
                                    await DisplayAlert(null, "Serviço reagendado com sucesso.", "OK");
                                    try
                                    {
                                        // Reloads the list so the new date appears. Errors are
                                        // handled as in OnAppearing, since this path is outside
                                        // that try block.
                                        cancellation = new CancellationTokenSource();
                                        await Sincronizar(cancellation.Token);
                                    }
                                    catch (Exception exception)
                                    {
                                        Console.WriteLine(exception.Message);
                                        frameErro.IsVisible = true;
                                        indicador.IsRunning = false;
                                    }
                                    break;
                                }
                        }
                        // Ends the hotel branch so the slot-picker code below never runs for hotel
                        // orders.
                        return;
                    }

                    // Request body for the slot search: the chosen date, the period length and the
                    // service type, with the busy intervals added below.
                    var horarios = new Horarios
                    {
                        DataServico = data,
                        Periodo = semana.Periodo,
                        TipoServico = tipo_servico
                    };

                    // horarios existentes
                    foreach (var item in Carrinho.Pedido.PedidoCompra)
                    {
                        // Bookings are matched to the chosen calendar date, and only their times
                        // of day are sent. These become the busy intervals the server
                        // should leave out of the free slots.
                        foreach (var agenda in item.PedidoAgenda.Where(x => x.DataInicial?.Date == data.Date).Select(x => new { Inicial = x.DataInicial?.TimeOfDay, Final = x.DataFinal?.TimeOfDay }).ToList())
                        {
                            if (agenda == null)
                            {
                                continue;
                            }

                            // Intervals are sent as minutes since midnight, so 14:30 becomes 870.
                            // Inicial is never null here, because the Where keeps only entries
                            // whose DataInicial has the chosen date.
                            horarios.Existentes.Add(new Horarios.HorariosExistentes
                            {
                                Inicial = agenda.Inicial.Value.TotalMinutes,
                                Final = agenda.Final.Value.TotalMinutes
                            });
                        }
                    }

                    UserDialogs.Instance.ShowLoading("Buscando horários...");
                    // The server answers with the free start times as a list of TimeSpan values.
                    // Null is read as a request failure, and an empty list as a fully booked day.
                    var lista = await HttpAdapter.PostAsync<List<TimeSpan>>("https://api.example", string.Format("/api/servicos/buscarHorarios/{0}", usuario.Id), horarios, HttpAdapter.Token);
                    UserDialogs.Instance.HideLoading();
                    if (lista == null)
                    {
                        await DisplayAlert(null, "Erro ao buscar horários. Por favor, tente novamente.", "OK");
                        return;
                    }

                    if (lista.Count == 0)
                    {
                        await DisplayAlert(null, "Não há mais horários disponíveis para este dia.", "OK");
                        return;
                    }

                    // Today's date is refused after the slot list
                    // is fetched, so today never offers a time even when the server returns slots.
                    if (data.Date == DateTime.Today)
                    {
                        await DisplayAlert(null, "Não há mais horários disponíveis para este dia.", "OK");
                        return;
                    }

                    var lista_horarios = new List<string>();
                    foreach (var item in lista)
                    {
                        // Each label has two-digit hours and minutes joined by a colon, with a
                        // trailing "h", such as "09:30h". The parsing below depends on that fixed
                        // layout.
                        lista_horarios.Add(item.ToString("hh\\:mm") + "h");
                    }

                    // The cancel button is labelled "Cancelar". Choosing it returns that text,
                    // which the lower-case comparison catches.
                    var horario_selecionado = await UserDialogs.Instance.ActionSheetAsync("Escolha um horário:", "Cancelar", null, null, lista_horarios.ToArray());
                    if (horario_selecionado.ToLower() == "cancelar")
                    {
                        return;
                    }

                    // Reads characters 0–1 as hours and 3–4 as minutes, so "09:30h" gives 9 and
                    // 30. The labels come from "hh", which is the hours part of the TimeSpan, so a
                    // span of a day or more would lose its days.
                    var horas = horario_selecionado.Substring(0, 2);
                    var minutos = horario_selecionado.Substring(3, 2);

                    data = new DateTime(data.Year, data.Month, data.Day, int.Parse(horas), int.Parse(minutos), 0, DateTimeKind.Utc);

                    // Subtracting DateTime values ignores Kind, so the picked slot is measured
                    // against the local clock. For example, at 10:00 today a slot at 09:00
                    // tomorrow is 23 hours away and is refused.
                    TimeSpan diferenca_data = data - DateTime.Now;

                    if (diferenca_data.TotalHours < 24)
                    {
                        await DisplayAlert(null, "Só é possível agendar serviços com no mínimo 24h de antecedência.", "OK");
                        return;
                    }

                    // envia para o servidor
                    var reagendamento_default = new Models.Reagendamento()
                    {
                        Id = pedido.Id,
                        DataInicial = data,
                        DataFinal = data.AddHours(semana.Periodo)
                    };

                    UserDialogs.Instance.ShowLoading("Enviando...");
                    var resposta_default = await HttpAdapter.PutAsync<RespostaReagendamento>("https://api.example", Constantes.PUT_REAGENDAMENTO(pedido.Id), reagendamento_default, HttpAdapter.Token);
                    UserDialogs.Instance.HideLoading();

                    // Handles the server reply the same way as the hotel branch, including the
                    // reload on success.
                    switch (resposta_default)
                    {
                        case RespostaReagendamento.NAO_DISPONIVEL:
                            {
                                await DisplayAlert(null, "Este horário não está mais disponível.", "OK");
                                break;
                            }
                        case RespostaReagendamento.ERRO:
                            {
                                await DisplayAlert(null, "Erro ao reagendar o serviço. Por favor, tente novamente.", "OK");
                                break;
                            }
                        case RespostaReagendamento.SUCESSO:
                            {
                                await DisplayAlert(null, "Serviço reagendado com sucesso.", "OK");
                                try
                                {
                                    cancellation = new CancellationTokenSource();
                                    await Sincronizar(cancellation.Token);
                                }
                                catch (Exception exception)
                                {
                                    Console.WriteLine(exception.Message);
                                    frameErro.IsVisible = true;
                                    indicador.IsRunning = false;
                                }
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Resets both status frames and starts the spinner before the request, so a failed earlier
        /// load does not stay on screen. A null list shows the error frame, and an empty list shows
        /// the no-records frame. Otherwise it fills in each appointment's display text and binds
        /// the list. The spinner is stopped on every path that returns normally, and callers stop
        /// it when an exception is thrown.
        /// </summary>
        private async Task Sincronizar(CancellationToken cancellation)
        {
            frameErro.IsVisible = false;
            frameNenhumCadastro.IsVisible = false;
            indicador.IsRunning = true;

            var lista = await HttpAdapter.GetAsync<List<PedidoCompra>>("https://api.example", Constantes.GET_TODOS_PEDIDOS(usuario.Id), cancellation, HttpAdapter.Token);
            if (lista == null)
            {
                frameErro.IsVisible = true;
            }
            else if (lista.Count == 0)
            {
                frameNenhumCadastro.IsVisible = true;
            }
            else
            {
                foreach (var pedido in lista)
                {
                    // Hotel appointments show the date alone as dd/MM/yyyy. All other services
                    // also show the 24-hour start time after "às". Both forms call
                    // DataInicial.Value, so each appointment is expected to have a start date.
                    if (pedido.TipoServico == (int)EServicos.HOTEL)
                    {
                        foreach (var item in pedido.PedidoAgenda)
                        {
                            item.DataServico = "Data: " + item.DataInicial.Value.ToString("dd/MM/yyyy");
                        }
                    }
                    else
                    {
                        foreach (var item in pedido.PedidoAgenda)
                        {
                            item.DataServico = "Data: " + item.DataInicial.Value.ToString("dd/MM/yyyy") + " às " + item.DataInicial.Value.ToString("HH:mm");
                        }
                    }
                }

                // Binding is the last step, so the list shows only fully formatted items.
                list.ItemsSource = lista;
            }

            indicador.IsRunning = false;
        }
    }
}
