/*
 * Cart page that shows the items of a shared order and lets the user pick a payment method, a card
 * and an installment count, apply a coupon, and submit the order. OnAppearing loads the user's
 * saved cards and copies the order's items into the list. ExibeValores then works out the total,
 * discount, amount due and installment options, and deleting an item or accepting a coupon runs it
 * again. Button_Clicked checks the choices, copies the totals, coupon, user and card into Pedido,
 * posts it and reports the server's RespostaPedido. Pedido is static and is replaced only after a
 * PAGO answer, so the cart's contents survive leaving and reopening the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Enums;
using QuabeRio.Models;
using QuabeRio.Utils;
using QuabeRio.Views.Cartoes;
using QuabeRio.Views.Pets;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace QuabeRio.Views.Servicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Carrinho : ContentPage
    {
        /// <summary>
        /// Shared by every Carrinho instance and by any code reading Carrinho.Pedido; it lives
        /// beyond one page and is reset only when the server answers PAGO.
        /// </summary>
        public static Pedido Pedido = new Pedido();

        /// <summary>
        /// Coupon that passed every check in Button_Cupom, or null until one does; ExibeValores
        /// reads its type to recompute a percentage discount.
        /// </summary>
        private Cupom cupom;

        private Usuario usuario;

        /// <summary>
        /// Bound to the list view; Button_Delete removes from both this and Pedido.PedidoCompra so
        /// the two stay in step.
        /// </summary>
        private ObservableCollection<PedidoCompra> compras;

        /// <summary>
        /// Entry of the installment picker: Quantidade is copied into Pedido.NumeroParcelas and
        /// Texto is what the user sees.
        /// </summary>
        private class Parcela
        {
            public int Quantidade { get; set; }
            public string Texto { get; set; }
        }

        /// <summary>
        /// Discount as a currency amount, never a percent: either the coupon's fixed value or its
        /// percentage of the current total. It is zero until a coupon is accepted.
        /// </summary>
        private decimal desconto;
        
        public Carrinho(Usuario usuario)
        {
            InitializeComponent();

            this.usuario = usuario;

            // Position in this list is what counts: index 0 is card and index 1 is cash, which
            // Pagamento_SelectedIndexChanged depends on.
            var tipoPagamento = new[]
            {
                new {Id = 0, Nome = "Cartão de crédito"},
                new {Id = 1, Nome = "Dinheiro"}
            }.ToList();

            pickerPagamento.ItemsSource = tipoPagamento;
        }

        /// <summary>
        /// Runs on every appearance, including the return from CadastrarCartao or MeusPets, so
        /// cards and items are reloaded each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading("Carregando...");

            var cartoes = await HttpAdapter.GetAsync<List<CartaoPagarMe>>(
                "https://api.example",
                Constantes.GET_CARTOES(usuario.Id),
                token: HttpAdapter.Token);

            UserDialogs.Instance.HideLoading();

            // A null result counts as a failed load; an empty list means the user has no saved
            // card, so cash is preselected instead.
            if (cartoes != null)
            {
                pickerCartao.ItemsSource = cartoes;

                if (cartoes.Count > 0)
                {
                    pickerCartao.SelectedIndex = 0;
                    // Setting this index fires Pagamento_SelectedIndexChanged, which writes
                    // TipoPagamento into Pedido and shows or hides the card and installment
                    // pickers.
                    pickerPagamento.SelectedIndex = 0;
                }
                else
                {
                    pickerCartao.SelectedIndex = -1;
                    pickerPagamento.SelectedIndex = 1;
                }
            }
            else
            {
                await DisplayAlert(null, "Não foi possível carregar as informações. Por favor, tente novamente.", "OK");
                await Navigation.PopAsync();
            }

            // The list view gets its own copy of the order's items, so later removals must be
            // applied to both collections.
            list.ItemsSource = compras = new ObservableCollection<PedidoCompra>(Pedido.PedidoCompra);

            ExibeValores();

            base.OnAppearing();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (Pedido.PedidoCompra.Count == 0)
            {
                await DisplayAlert(null, "Nenhum item foi adicionado ao carrinho.", "OK");
                return;
            }

            if (!pickerPagamento.IsValid) return;

            // For card payment there must be a chosen installment count and at least one saved
            // card, with an offer to register one, and then a chosen card.
            if (Pedido.TipoPagamento == (int)TipoPagamento.Cartão)
            {
                if (pickerParcelas.SelectedIndex == -1)
                {
                    await DisplayAlert(null, "Escolha a quantidade de parcelas.", "OK");
                    return;
                }

                if (pickerCartao.Items.Count < 1)
                {
                    if (await DisplayAlert(null, "Você não possui nenhum cartão cadastrado. Deseja cadastrar um cartão para poder realizar o pagamento?", "SIM", "NÃO"))
                        await Navigation.PushAsync(new CadastrarCartao(usuario));

                    return;
                }

                if (pickerCartao.SelectedIndex == -1)
                {
                    await DisplayAlert(null, "Escolha o cartão que deseja efetuar o pagamento.", "OK");
                    return;
                }
            }

            var pagamento = await DisplayAlert(null, "Deseja finalizar a compra e realizar o pagamento?", "SIM", "NÃO");
            if (!pagamento) return;

            // The total sent is the sum of items before the discount; the discount travels in its
            // own field.
            Pedido.ValorTotal = CalculaValorTotal();
            Pedido.Desconto = desconto;
            Pedido.CodigoCupom = cupom?.Codigo;
            Pedido.ReferenciaId = usuario.ReferenciaId;
            Pedido.UsuarioId = usuario.Id;

            if (Pedido.TipoPagamento == (int)TipoPagamento.Cartão)
            {
                // These casts rely on the pickers holding CartaoPagarMe and Parcela items, as
                // OnAppearing and ExibeValores fill them.
                Pedido.CartaoPagarMeId = (pickerCartao.SelectedItem as CartaoPagarMe).Id;
                Pedido.NumeroParcelas = (pickerParcelas.SelectedItem as Parcela).Quantidade;
            }
            else
            {
                // Cash orders always go out as a single installment.
                Pedido.NumeroParcelas = 1;
            }

            UserDialogs.Instance.ShowLoading("Enviando pedido...");
            var resposta = await HttpAdapter.PostAsync<RespostaPedido>(
                "https://api.example",
                "/api/servicos/adicionar_pedido",
                Pedido,
                token: HttpAdapter.Token);
            UserDialogs.Instance.HideLoading();

            switch (resposta)
            {
                case RespostaPedido.ERRO:
                    await DisplayAlert(null, "Não foi possível realizar o pagamento. Por favor, tente novamente.", "OK");
                    break;
                case RespostaPedido.ERRO_TELEFONE:
                    await DisplayAlert(null, "Você cadastrou seu telefone? Precisamos dele para realizar o pagamento 😉", "OK");
                    break;
                case RespostaPedido.NEGADO:
                    await DisplayAlert(null, "Pagamento negado. Por favor, tente novamente.", "OK");
                    break;
                case RespostaPedido.PAGO:
                    if (Pedido.TipoPagamento == (int)TipoPagamento.Cartão)
                    {
                        await DisplayAlert(null, "Pagamento realizado com sucesso.", "OK");
                    }
                    else
                    {
                        await DisplayAlert(null, "Pedido agendado com sucesso. Realize o pagamento ao colaborador que relizar o serviço.", "OK");
                    }
                    
                    // Only here is the shared order replaced, which empties the cart. Every other
                    // outcome keeps the items and choices so the user can try again.
                    Pedido = new Pedido();
                    await Navigation.PopToRootAsync();
                    break;
                // Any response not matched above ends here with the connection message.
                default:
                    await DisplayAlert(null, "Não foi possível realizar a compra. Por favor, verifique sua conexão com a internet e tente novamente.", "OK");
                    break;
            }
        }

        private async void Button_Continuar(object sender, EventArgs e)
        {
            // A user with more than one pet goes to MeusPets with true as its second argument;
            // otherwise the page just returns to the previous one.
            if (usuario.Pet.Count > 1)
                await Navigation.PushAsync(new MeusPets(usuario, true));
            else
                await Navigation.PopAsync();
        }

        private async void Button_Delete(object sender, EventArgs e)
        {
            // The item to remove arrives in the tapped row's Button.CommandParameter; anything
            // else is ignored.
            if (!(sender is Button button)) return;
            if (!(button.CommandParameter is PedidoCompra item)) return;

            var exclusao = await DisplayAlert(null, "Excluir item?", "SIM", "NÃO");
            if (exclusao)
            {
                Pedido.PedidoCompra.Remove(item);
                compras.Remove(item);

                ExibeValores();
            }
        }

        private async void Button_Cupom(object sender, EventArgs e)
        {
            if (!textCupom.Text.StringNaoNula())
            {
                await DisplayAlert(null, "Informe o código do cupom.", "OK");
                return;
            }

            UserDialogs.Instance.ShowLoading("Buscando cupom...");
            // The coupon is kept in a local until it passes validation, so a rejected or unknown
            // code leaves the accepted coupon and its discount as they were.
            var cupom = await HttpAdapter.GetAsync<Cupom>(
                "https://api.example",
                Constantes.GET_CUPOM(textCupom.Text),
                token: HttpAdapter.Token);
            UserDialogs.Instance.HideLoading();

            if (cupom != null)
            {
                #region cupom inválido
                // The checks run in this order and the first one that fails ends the method:
                // Valido equal to 0, an expiry earlier than now, Quantidade equal to 0, or a CPF
                // set on the coupon that differs from the user's.
                if (cupom.Valido == 0)
                {
                    await DisplayAlert(null, "Cupom inválido.", "OK");
                    return;
                }
                #endregion

                #region cupom vencido
                if (cupom.DataValidade < DateTime.Now)
                {
                    await DisplayAlert(null, "Cupom vencido.", "OK");
                    return;
                }
                #endregion

                #region cupom esgotado
                if (cupom.Quantidade == 0)
                {
                    await DisplayAlert(null, "Cupom esgotado.", "OK");
                    return;
                }
                #endregion

                #region cupom exclusivo
                if (cupom.Cpf.StringNaoNula() && !cupom.Cpf.Equals(usuario.Cpf))
                {
                    await DisplayAlert(null, "Cupom exclusivo.", "OK");
                    return;
                }
                #endregion

                // Only at this point does the new coupon replace any earlier one.
                this.cupom = cupom;

                switch (cupom.TipoCupom)
                {
                    // A fixed-value coupon's amount is used as it stands and does not follow later
                    // changes to the total.
                    case TipoCupom.Real:
                        {
                            desconto = cupom.Desconto;
                            break;
                        }
                    case TipoCupom.Percentual:
                        {
                            // ExibeValores works the percentage out again on every change of the
                            // total; for example 10 percent of 250.00 gives 25.00, and 15.00 once
                            // the total drops to 150.00.
                            desconto = (cupom.Desconto / 100) * CalculaValorTotal();
                            break;
                        }
                }

                ExibeValores();
            }
            else
            {
                await DisplayAlert(null, "Este cupom não existe.", "OK");
            }
        }

        /// <summary>
        /// Index 0 chooses card and shows the card and installment pickers, and index 1 chooses
        /// cash and hides them. Any other index, such as -1, leaves Pedido and the pickers as they
        /// were.
        /// </summary>
        private void Pagamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!(sender is Jarvis.Components.Xamarin.Forms.Views.Picker picker)) return;

            if (picker.SelectedIndex == 0)
            {
                Pedido.TipoPagamento = (int)TipoPagamento.Cartão;

                pickerCartao.IsVisible = true;
                pickerParcelas.IsVisible = true;
            }
            else if (picker.SelectedIndex == 1)
            {
                Pedido.TipoPagamento = (int)TipoPagamento.Dinheiro;

                pickerCartao.IsVisible = false;
                pickerParcelas.IsVisible = false;
            }
        }

        /// <summary>
        /// The installment list depends on the amount due: below 100 one option, from 100 up to
        /// below 150 two, and 150 or more three. For example, a total of 180.00 less 20.00 gives
        /// 160.00, shown as 1x 160.00, 2x 80.00 and 3x 53.33.
        /// </summary>
        private void ExibeValores()
        {
            if (cupom?.TipoCupom == TipoCupom.Percentual)
                desconto = (cupom.Desconto / 100) * CalculaValorTotal();

            // The amount due is never negative: a total of 30.00 with a 50.00 coupon shows 0.00 to
            // pay, while the discount line still shows 50.00.
            var valorPagar = CalculaValorTotal() - desconto < 0m ? 0m: CalculaValorTotal() - desconto;

            textValorTotal.Text = $"R$ {CalculaValorTotal():#,##0.00}";
            textDesconto.Text = $"R$ {desconto:#,##0.00}";
            textValorPagar.Text = $"R$ {valorPagar:#,##0.00}";

            if (valorPagar < 100)
            {
                var parcelas = new List<Parcela>
                {
                    new Parcela {Quantidade = 1, Texto = $"1x de R$ {valorPagar:#,##0.00}" },
                };
                pickerParcelas.ItemsSource = parcelas;
            }
            else if (valorPagar < 150)
            {
                var parcelas = new List<Parcela>
                {
                    new Parcela {Quantidade = 1, Texto = $"1x de R$ {valorPagar:#,##0.00}" },
                    new Parcela {Quantidade = 2, Texto = $"2x de R$ {valorPagar / 2:#,##0.00}" },
                };
                pickerParcelas.ItemsSource = parcelas;
            }
            else
            {
                var parcelas = new List<Parcela>
                {
                    new Parcela {Quantidade = 1, Texto = $"1x de R$ {valorPagar:#,##0.00}" },
                    new Parcela {Quantidade = 2, Texto = $"2x de R$ {valorPagar / 2:#,##0.00}" },
                    new Parcela {Quantidade = 3, Texto = $"3x de R$ {valorPagar / 3:#,##0.00}" }
                };
                pickerParcelas.ItemsSource = parcelas;
            }

            // The picker gets a new ItemsSource on each call, so the selection is set back to the
            // single-payment option.
            pickerParcelas.SelectedIndex = 0;
        }
        
        /// <summary>
        /// Sum of Valor over the order's items, and 0 for an empty cart. The total is recomputed on
        /// every call, never cached.
        /// </summary>
        private decimal CalculaValorTotal()
        {
            return Pedido.PedidoCompra.Sum(x => x.Valor);
        }
    }
}
