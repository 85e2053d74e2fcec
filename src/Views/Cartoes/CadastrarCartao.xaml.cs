/*
 * Lets a user register a payment card from a form. A button tap validates every field, then posts
 * the card data with the user's id to the API and waits for a boolean result. A cancellation
 * source is created for each submission and shared with OnDisappearing, which cancels any pending
 * request or error delay when the page leaves the screen. Success pops the page; a false result or
 * an exception shows the error frame.
 */
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.PagarMe;
using QuabeRio.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Cartoes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastrarCartao : ContentPage
    {
        /// <summary>
        /// Holds the source of the latest submission only; it stays null until the first valid
        /// submit.
        /// </summary>
        CancellationTokenSource cancellation;

        Usuario usuario;

        /// <summary>
        /// The user's Id is sent with each card as UsuarioId.
        /// </summary>
        public CadastrarCartao(Usuario usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
        }

        protected override void OnDisappearing()
        {
            // Null when no submission has started, so there is nothing to cancel.
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // If any check fails, every field is validated so each shows its own alert, and
            // nothing is sent. The CPF Validate call in the condition runs only when the earlier
            // checks pass, since || stops at the first true operand. The description field is
            // validated for display but never blocks submission.
            if (textNumeroCartao.IsValid == false || textDataValidadeCartao.IsValid == false || textCVVCartao.IsValid == false || textNomeCartao.IsValid == false || Validar.DataValidaCartao(textDataValidadeCartao.Text) == false || textCPF.Validate() == false)
            {
                textNumeroCartao.Validate();
                textDataValidadeCartao.Validate();
                textCVVCartao.Validate();
                textNomeCartao.Validate();
                textDescricaoCartao.Validate();
                textCPF.Validate();
            }
            else
            {
                textNumeroCartao.Validate();
                textDataValidadeCartao.Validate();
                textCVVCartao.Validate();
                textNomeCartao.Validate();
                textDescricaoCartao.Validate();
                textCPF.Validate();

                // Dots and dash are stripped before the check, so "123.456.789-09" becomes
                // "12345678909".
                if (Validar.CPFValido(textCPF.Text.Replace(".", "").Replace("-", "")))
                {
                    try
                    {
                        cancellation = new System.Threading.CancellationTokenSource();
                        await Cadastrar(cancellation.Token);
                    }
                    catch (Exception ex)
                    {
                        // This is also reached when the token is cancelled during the request or
                        // during the error delay.
                        Console.WriteLine(ex.Message);
                        indicador.IsVisible = false;
                        frameErro.IsVisible = true;
                        // Stopping the indicator brings the form back, so the user can try again.
                        indicador.IsRunning = false;
                    }
                }
                else
                {
                    textCPF.AlertIsVisible = true;
                }
            }
        }

        async Task Cadastrar(CancellationToken cancellation)
        {
            // An error left by an earlier attempt is cleared first.
            frameErro.IsVisible = false;
            indicador.IsVisible = true;
            indicador.IsRunning = true;
            // An expiry typed as "MM/YY" is sent as "MMYY".
            var criarCartaoPagarMe = new CriarCartaoPagarMe
            {
                card_number = textNumeroCartao.Text,
                card_expiration_date = textDataValidadeCartao.Text.Replace("/", ""),
                card_cvv = textCVVCartao.Text,
                card_holder_name = textNomeCartao.Text,
                dados = new CartaoPagarMe
                {
                    Descricao = textDescricaoCartao.Text,
                    Cpf = textCPF.Text,
                    UsuarioId = usuario.Id,
                    Bandeira = ""
                }
            };

            // The response body is read as a bool that tells whether the card was stored.
            var response = await HttpAdapter.PostAsync<bool>("https://api.example", "/api/usuarios/cadastrar_cartao", criarCartaoPagarMe, cancellation, HttpAdapter.Token);

            if (response)
            {
                await Navigation.PopAsync();
            }
            else
            {
                // Shows the error for three seconds, then hides it and resets the indicator so the
                // user can retry.
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
                await Task.Delay(3000, cancellation);
                frameErro.IsVisible = false;
                indicador.IsRunning = false;
                indicador.IsVisible = true;
            }
        }
    }
}
