/*
 * Lets a user book a service for a pet. The constructor builds one purchase order from the service
 * and the user. OnAppearing summarizes the service's weekdays and adds one empty schedule slot per
 * package unit. OnItemTapped fills a slot with a date and, except for hotel services, a time
 * offered by the server. Button_Clicked validates the slots, moves the order into the shared cart,
 * and takes this page and the page given to the constructor off the navigation stack. The order
 * object pedido_compra is the state all handlers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Enums;
using QuabeRio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Servicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgendarServico : ContentPage
    {
        /// <summary>
        /// The user handed on to the cart page when the booking is confirmed.
        /// </summary>
        private Usuario usuario;
        /// <summary>
        /// Service being booked; its Semana flags decide which weekdays are offered, and its
        /// Quantidade decides how many dates must be picked.
        /// </summary>
        private Servico servico;
        /// <summary>
        /// The order under construction; its PedidoAgenda slots are the list rows and are edited in
        /// place by OnItemTapped.
        /// </summary>
        private PedidoCompra pedido_compra;
        /// <summary>
        /// Page that opened this one; after checkout it is removed from the navigation stack
        /// together with this page.
        /// </summary>
        private Page page;

        /// <summary>
        /// Copies description, price, image and type from the service, and the ids from the user,
        /// into the order; no slots are created here because OnAppearing adds them.
        /// </summary>
        public AgendarServico(int pet_id, Usuario usuario, Servico servico, Page page)
        {
            InitializeComponent();

            this.usuario = usuario;
            this.servico = servico;
            this.page = page;
            // Binding to the service lets the XAML show its fields directly.
            BindingContext = servico;

            pedido_compra = new PedidoCompra
            {
                ServicoDescricao = servico.Nome,
                Valor = servico.Valor,
                UrlImagem = servico.UrlImagem,
                TipoServico = servico.TipoServico,
                ReferenciaId = usuario.ReferenciaId,
                UsuarioId = usuario.Id,
                ServicoId = servico.Id,
                PetId = pet_id
            };
        }

        /// <summary>
        /// Walks the weekday flags from Monday to Sunday, gathering each run of consecutive
        /// available days into current (first day) and last (latest day), and writes the run out
        /// when an unavailable day closes it. With Monday to Friday flagged, Monday sets current,
        /// last advances to Friday, Saturday's 0 appends "Segunda-Feira a Sexta-Feira; ", and
        /// Sunday adds nothing. Runs don't wrap from Sunday back to Monday.
        /// </summary>
        protected override void OnAppearing()
        {
            var temp_text = "";
            var current = "";
            var last = "";
            // counting is true while inside a run of available days.
            var counting = false;

            if (servico.Semana.Segunda == 1)
            {
                if (!counting)
                {
                    current = "Segunda-Feira";
                    counting = true;
                }
                last = "Segunda-Feira";
            }

            if (servico.Semana.Terca == 1)
            {
                if (!counting)
                {
                    current = "Terça-Feira";
                    counting = true;
                }
                last = "Terça-Feira";
            }
            else
            {
                // Tuesday's branch assigns rather than appends because only Monday can be pending
                // here, so the text is still empty and the run is a single day.
                counting = false;

                if (!current.Equals(""))
                {
                    temp_text = $"{current}; ";
                    current = "";
                    last = "";
                }
            }

            if (servico.Semana.Quarta == 1)
            {
                if (!counting)
                {
                    current = "Quarta-Feira";
                    counting = true;
                }
                last = "Quarta-Feira";
            }
            else
            {
                counting = false;

                if (!current.Equals(""))
                {
                    // A run of one day prints only its name; a longer run prints "first a last".
                    if (current.Equals(last))
                    {
                        temp_text += $"{current}; ";
                    }
                    else
                    {
                        temp_text += $"{current} a {last}; ";
                    }
                    current = "";
                    last = "";
                }
            }

            if (servico.Semana.Quinta == 1)
            {
                if (!counting)
                {
                    current = "Quinta-Feira";
                    counting = true;
                }
                last = "Quinta-Feira";
            }
            else
            {
                counting = false;

                if (!current.Equals(""))
                {
                    if (current.Equals(last))
                    {
                        temp_text += $"{current}; ";
                    }
                    else
                    {
                        temp_text += $"{current} a {last}; ";
                    }
                    current = "";
                    last = "";
                }
            }

            if (servico.Semana.Sexta == 1)
            {
                if (!counting)
                {
                    current = "Sexta-Feira";
                    counting = true;
                }
                last = "Sexta-Feira";
            }
            else
            {
                counting = false;

                if (!current.Equals(""))
                {
                    if (current.Equals(last))
                    {
                        temp_text += $"{current}; ";
                    }
                    else
                    {
                        temp_text += $"{current} a {last}; ";
                    }
                    current = "";
                    last = "";
                }
            }

            if (servico.Semana.Sabado == 1)
            {
                if (!counting)
                {
                    current = "Sábado";
                    counting = true;
                }
                last = "Sábado";
            }
            else
            {
                counting = false;

                if (!current.Equals(""))
                {
                    if (current.Equals(last))
                    {
                        temp_text += $"{current}; ";
                    }
                    else
                    {
                        temp_text += $"{current} a {last}; ";
                    }
                    current = "";
                    last = "";
                }
            }

            if (servico.Semana.Domingo == 1)
            {
                if (!counting)
                {
                    current = "Domingo";
                    counting = true;
                }
                last = "Domingo";
            }
            else
            {
                counting = false;

                if (!current.Equals(""))
                {
                    if (current.Equals(last))
                    {
                        temp_text += $"{current}; ";
                    }
                    else
                    {
                        temp_text += $"{current} a {last}; ";
                    }
                    current = "";
                    last = "";
                }
            }

            if (counting)
            {
                if (temp_text.Equals("") && servico.Semana.Segunda == 1)
                {
                    temp_text = $"Todos";
                }
                else if (current.Equals(last))
                {
                    temp_text += $"{current}; ";
                }
                else
                {
                    temp_text += $"{current} a {last}; ";
                }
            }

            textDiasDisponiveis.Text = "Dias de atendimento: " + temp_text;

            if (servico.Quantidade == 1)
            {
                textSelecioneData.Text = $"Selecione a data desejada:";
            }
            else
            {
                // The :00 format pads the count, so a quantity of 4 shows "04".
                textSelecioneData.Text = $"Selecione {servico.Quantidade:00} datas desejadas:";
            }

            // One empty schedule slot is created per unit of the package, once: a later appearance
            // finds them made. Each slot is labeled with its position when there is more than one,
            // for example "2º item do Banho".
            for (var i = pedido_compra.PedidoAgenda.Count; i < servico.Quantidade; i++)
            {
                pedido_compra.PedidoAgenda.Add(new PedidoAgenda
                {
                    ServicoDescricao = servico.Quantidade == 1 ? pedido_compra.ServicoDescricao : $"{i + 1}º item do {pedido_compra.ServicoDescricao}",
                    DataInicial = null,
                    DataDescricao = $"Clique para selecionar a data {i + 1}",
                    ReferenciaId = pedido_compra.ReferenciaId
                });
            }

            // The list rows are the order's own slot objects, so edits made by OnItemTapped land
            // directly in the order.
            list.ItemsSource = pedido_compra.PedidoAgenda;

            base.OnAppearing();
        }

        /// <summary>
        /// Clearing the selection removes the row highlight so the same row can be tapped again;
        /// the real work happens in OnItemTapped.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Fills the tapped slot through a chain of checks, each of which stops with an alert. The
        /// date must not be before now, its weekday must be flagged in Semana, and the server must
        /// confirm service for the user. Hotel services get a fixed 08:00 start, while other
        /// services ask the server for free times. In both cases DataFinal is DataInicial plus
        /// Periodo hours, which the interval lookups below rely on.
        /// </summary>
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is PedidoAgenda agenda)
            {
                // Data

                var select = await UserDialogs.Instance.DatePromptAsync();

                // Cancelling the date dialog leaves the slot unchanged.
                if (!select.Ok) return;

                var data = select.SelectedDate;
                
                if (DateTime.Compare(data, DateTime.Now) < 0)
                {
                    await DisplayAlert(null, "Não há mais horários disponíveis para este dia.", "OK");
                    return;
                }

                // Maps the .NET weekday to the matching flag; a 0 flag means there is no service
                // that day.
                switch (data.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        if (servico.Semana.Domingo == 0)
                        {
                            await DisplayAlert(null, "Este dia não está disponível.", "OK");
                            return;
                        }
                        break;
                    case DayOfWeek.Monday:
                        if (servico.Semana.Segunda == 0)
                        {
                            await DisplayAlert(null, "Este dia não está disponível.", "OK");
                            return;
                        }
                        break;
                    case DayOfWeek.Tuesday:
                        if (servico.Semana.Terca == 0)
                        {
                            await DisplayAlert(null, "Este dia não está disponível.", "OK");
                            return;
                        }
                        break;
                    case DayOfWeek.Wednesday:
                        if (servico.Semana.Quarta == 0)
                        {
                            await DisplayAlert(null, "Este dia não está disponível.", "OK");
                            return;
                        }
                        break;
                    case DayOfWeek.Thursday:
                        if (servico.Semana.Quinta == 0)
                        {
                            await DisplayAlert(null, "Este dia não está disponível.", "OK");
                            return;
                        }
                        break;
                    case DayOfWeek.Friday:
                        if (servico.Semana.Sexta == 0)
                        {
                            await DisplayAlert(null, "Este dia não está disponível.", "OK");
                            return;
                        }
                        break;
                    case DayOfWeek.Saturday:
                        if (servico.Semana.Sabado == 0)
                        {
                            await DisplayAlert(null, "Este dia não está disponível.", "OK");
                            return;
                        }
                        break;
                }

                // The loading indicator is hidden on each failure path below and before each later
                // dialog.
                UserDialogs.Instance.ShowLoading("Verificando data...");

                // A null reply is treated as a connection failure, and a reply with sucesso false
                // as no coverage in the user's region.
                var verificar = await HttpAdapter.GetAsync<Operacao>("https://api.example", string.Format("/api/servicos/verificarAtendimento/{0}", pedido_compra.UsuarioId), HttpAdapter.Token);

                if (verificar != null)
                {
                    if (!verificar.sucesso)
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert(null, "Este serviço não está disponível na sua região.", "OK");
                        return;
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert(null, "Poxa, teve falha de conexão 😔\nVerifique a sua rede de dados e tente de novo!", "OK");
                    return;
                }

                if (servico.TipoServico == (int)EServicos.HOTEL)
                {
                    UserDialogs.Instance.HideLoading();

                    // Hotel stays start at 08:00 on the chosen day; Kind Utc only labels the value
                    // and doesn't convert it.
                    var agendar = new DateTime(data.Year, data.Month, data.Day, 8, 0, 0, DateTimeKind.Utc);

                    // Same-day hotel check-in is refused.
                    if (agendar.Date == DateTime.Today)
                    {
                        await DisplayAlert(null, "Deve ser agendado para o próximo dia disponível.", "OK");
                        return;
                    }

                    agenda.DataDescricao = $"Data: {agendar:dd/MM/yyyy}";
                    agenda.DataInicial = agendar;
                    agenda.DataFinal = agendar.AddHours(servico.Semana.Periodo);
                }
                else
                {
                    // Request body for the free-times query: the day at 08:00, the service length
                    // and type, and in Existentes the intervals already taken.
                    var horarios = new Horarios
                    {
                        DataServico = new DateTime(data.Year, data.Month, data.Day, 8, 0, 0, DateTimeKind.Utc),
                        Periodo = servico.Semana.Periodo,
                        TipoServico = servico.TipoServico
                    };

                    // Collects the start and end, as minutes since midnight, of slots in this
                    // order already set on the same day; for example, 09:00 to 10:00 becomes 540
                    // to 600. Final.Value relies on DataFinal being set whenever DataInicial is.
                    foreach (var date in pedido_compra.PedidoAgenda.Where(x => x.DataInicial.HasValue && x.DataInicial.Value.Date == data.Date).Select(x => new { Inicial = x.DataInicial.HasValue ? x.DataInicial.Value.TimeOfDay : (TimeSpan?)null, Final = x.DataFinal.HasValue ? x.DataFinal.Value.TimeOfDay : (TimeSpan?)null }).ToList())
                    {
                        if (date != null)
                        {
                            horarios.Existentes.Add(new Horarios.HorariosExistentes { Inicial = date.Inicial.Value.TotalMinutes, Final = date.Final.Value.TotalMinutes });
                        }
                    }

                    // Slots of orders already in the cart on the same day are added as well, so a
                    // time booked in the cart isn't offered again.
                    foreach (var c in Carrinho.Pedido.PedidoCompra)
                    {
                        foreach (var date in c.PedidoAgenda.Where(x => x.DataInicial.HasValue && x.DataInicial.Value.Date == data.Date).Select(x => new { Inicial = x.DataInicial.HasValue ? x.DataInicial.Value.TimeOfDay : (TimeSpan?)null, Final = x.DataFinal.HasValue ? x.DataFinal.Value.TimeOfDay : (TimeSpan?)null }).ToList())
                        {
                            if (date != null)
                            {
                                horarios.Existentes.Add(new Horarios.HorariosExistentes { Inicial = date.Inicial.Value.TotalMinutes, Final = date.Final.Value.TotalMinutes });
                            }
                        }
                    }

                    UserDialogs.Instance.ShowLoading("Buscando horários...");

                    var available = await HttpAdapter.PostAsync<List<TimeSpan>>("https://api.example", string.Format("/api/servicos/buscarHorarios/{0}", pedido_compra.UsuarioId), horarios, HttpAdapter.Token);

                    UserDialogs.Instance.HideLoading();

                    // A null list means the request failed, while an empty list means the day is
                    // full.
                    if (available == null)
                    {
                        await DisplayAlert(null, "Erro ao buscar horários. Por favor, tente novamente.", "OK");
                        return;
                    }

                    if (available.Count == 0)
                    {
                        await DisplayAlert(null, "Não há mais horários disponíveis para este dia.", "OK");
                        return;
                    }

                    // For today, only times later than the current clock time are offered.
                    if (data.Date == DateTime.Today)
                    {
                        available = available.Where(x => x > DateTime.Now.TimeOfDay).ToList();
                    }

                    var times = new List<string>();

                    // Each time is shown as "hh:mm" plus "h", so 14:30 becomes "14:30h". The
                    // parsing below reads the hour and minute back from characters 0–1 and 3–4 of
                    // the chosen label.
                    foreach (var a in available)
                        times.Add(a.ToString(@"hh\:mm") + "h");

                    var result = await UserDialogs.Instance.ActionSheetAsync("Escolha um horário:", "Cancelar", null, null, times.ToArray());

                    // The cancel button returns its own label, "Cancelar".
                    if (result.ToLower() == "cancelar") return;

                    var hour = int.Parse(result.Substring(0, 2));
                    var minute = int.Parse(result.Substring(3, 2));

                    var agendar = new DateTime(data.Year, data.Month, data.Day, hour, minute, 0, DateTimeKind.Utc);

                    // Subtraction ignores DateTimeKind, so this compares wall-clock values.
                    // Example: at Monday 10:00, a Tuesday 09:00 choice is 23 hours away and is
                    // refused.
                    var hours = agendar - DateTime.Now;

                    if (hours.TotalHours < 24)
                    {
                        await DisplayAlert(null, "Só é possível agendar serviços com no mínimo 24h de antecedência.", "OK");
                        return;
                    }

                    agenda.DataDescricao = $"Data: {agendar:dd/MM/yyyy} às {hour:00}:{minute:00}h";
                    agenda.DataInicial = agendar;
                    agenda.DataFinal = agendar.AddHours(servico.Semana.Periodo);
                }
            }
        }

        /// <summary>
        /// Confirms the booking. Every slot must have a date, and packages of 2 and 4 dates must
        /// fit their span; only then does the order join the cart and navigation move on.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            foreach (var agenda in pedido_compra.PedidoAgenda)
            {
                if (!agenda.DataInicial.HasValue)
                {
                    await DisplayAlert(null, "Por favor, preencha as datas dos serviços.", "OK");
                    return;
                }
            }

            // Package rules are checked here. All dates of the two-visit package must lie within
            // 20 days, from the earliest to the latest.
            if (servico.Quantidade == 2)
            {
                // Min and Max run over nullable values, and the loop above guarantees every value
                // is set. Example: a first date on the 1st and a last date on the 22nd are 21 days
                // apart, more than 20, so the booking is refused.
                var primeira = pedido_compra.PedidoAgenda.Min(x => x.DataInicial);
                var ultima = pedido_compra.PedidoAgenda.Max(x => x.DataInicial);

                if (ultima - primeira > TimeSpan.FromDays(20))
                {
                    await DisplayAlert(null, "Para o pacote quinzenal os serviços devem ser agendados dentro de um período de 20 dias.", "OK");
                    return;
                }
            }
            else if (servico.Quantidade == 4)
            {
                // The four-date package applies the same span check with a 40-day limit.
                var primeira = pedido_compra.PedidoAgenda.Min(x => x.DataInicial);
                var ultima = pedido_compra.PedidoAgenda.Max(x => x.DataInicial);

                if (ultima - primeira > TimeSpan.FromDays(40))
                {
                    await DisplayAlert(null, "Para o pacote mensal os serviços devem ser agendados dentro de um período de 40 dias.", "OK");
                    return;
                }
            }

            // The order is added to the shared cart before the cart page opens, so that page lists
            // it.
            Carrinho.Pedido.PedidoCompra.Add(pedido_compra);
            await Navigation.PushAsync(new Carrinho(usuario));
            // Removing the previous page and this one leaves the cart directly above whatever page
            // came before them.
            Navigation.RemovePage(page);
            Navigation.RemovePage(this);
        }
    }
}
