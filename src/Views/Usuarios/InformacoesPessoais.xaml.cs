/*
 * Lets a user edit phone, address and optionally password, then sends the changes to a remote API.
 * Typing a complete CEP into the postal-code field triggers a ViaCep lookup. The lookup fills
 * street, district, city and state and marks the CEP as valid, while any other length clears those
 * fields. The save button checks the required fields and the CEP flag, copies the form into the
 * Usuario given to the constructor and passes it to Atualizar. A cancellation source is created
 * for each save and is cancelled when the page disappears.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeRio.Helpers;

namespace QuabeRio.Views.Usuarios
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformacoesPessoais : ContentPage
    {
        /// <summary>
        /// Created anew on each save. OnDisappearing cancels it so a pending request or
        /// error-banner delay stops when the page leaves the screen.
        /// </summary>
        CancellationTokenSource cancellation;
        List<LocalAtendimento> listaLocal;
        Usuario usuario;
        /// <summary>
        /// Captured from the user at construction and written back unchanged on each save.
        /// Atualizar then refreshes the user's copy from the server.
        /// </summary>
        int compra_permitida;
        /// <summary>
        /// Saving is refused while this is false. It is set by the constructor, by each lookup
        /// result and by any CEP edit that is not a complete CEP.
        /// </summary>
        bool cepValido = false;
        /// <summary>
        /// Lets TextChanged ignore the first text change it receives. That first change, for
        /// instance the bound CEP arriving, then neither clears the address fields nor triggers a
        /// lookup.
        /// </summary>
        bool loaded = false;

        public InformacoesPessoais(Usuario usuario)
        {
            InitializeComponent();

            this.usuario = usuario;

            layout.BindingContext = usuario;

            compra_permitida = usuario.CompraPermitida;

            // A stored CEP counts as already valid only when purchases are allowed (value 1).
            // Otherwise the user must enter a CEP that passes lookup before saving.
            cepValido = usuario.Cep != null && compra_permitida == 1;
        }

        protected override void OnDisappearing()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        async void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (loaded)
            {
                var entry = sender as Jarvis.Components.Xamarin.Forms.Views.Entry;

                // Nine characters is a complete CEP with its hyphen, e.g. 01001-000, and only then
                // is a lookup made.
                if (entry != null && entry.Text.Length == 9)
                {
                    try
                    {
                        UserDialogs.Instance.ShowLoading("Aguarde...");

                        ViaCep.ViaCepResponse cep = await new ViaCep().Make(entry.Text);

                        UserDialogs.Instance.HideLoading();

                        textRua.Text = cep.logradouro;
                        textBairro.Text = cep.bairro;
                        textCidade.Text = cep.localidade;
                        textUF.Text = cep.uf;

                        // Number and complement belong to the previous address, so they are reset
                        // after a new lookup.
                        textComplemento.Text = "";
                        textNumeroCasa.Text = "";

                        cepValido = true;
                    }
                    catch (Exception)
                    { 
                        UserDialogs.Instance.HideLoading();

                        // Any exception from the lookup ends here, whether the CEP is unknown or
                        // the request failed.
                        await DisplayAlert(null, "CEP não encontrado", "OK");

                        cepValido = false;
                    }
                }
                else
                {
                    // An incomplete CEP invalidates the address, so the lookup-filled fields are
                    // emptied.
                    textRua.Text = "";
                    textBairro.Text = "";
                    textCidade.Text = "";
                    textUF.Text = "";

                    textComplemento.Text = "";
                    textNumeroCasa.Text = "";

                    cepValido = false;
                }
            }
            else
                loaded = true;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (!Validar.StringNaoNula(textTelefone.Text))
            {
                await DisplayAlert(null, "Informe o seu telefone.", "OK");

                return;
            }

            if (!Validar.StringNaoNula(textCep.Text))
            {
                await DisplayAlert(null, "Informe o seu CEP.", "OK");

                return;
            }    

            if (!Validar.StringNaoNula(textRua.Text))
            {
                await DisplayAlert(null, "Informe a sua rua.", "OK");

                return;
            }

            if (!Validar.StringNaoNula(textBairro.Text))
            {
                await DisplayAlert(null, "Informe o seu bairro.", "OK");

                return;
            }

            if (!Validar.StringNaoNula(textCidade.Text))
            {
                await DisplayAlert(null, "Informe a sua cidade.", "OK");

                return;
            }    
            
            if (!Validar.StringNaoNula(textUF.Text))
            {
                await DisplayAlert(null, "Informe o seu estado.", "OK");

                return;
            }

            // An empty house number is saved as "SN" rather than rejected.
            if (!Validar.StringNaoNula(textNumeroCasa.Text))
            {
                textNumeroCasa.Text = "SN";
            }     

            // Checked after the field checks, so an address typed by hand still needs a CEP that
            // passed lookup or was valid at construction.
            if (!cepValido)
            {
                await DisplayAlert(null, "Informe o seu CEP", "OK");

                return;
            }

            if (checkBoxNovaSenha.Checked)
            {
                if (!Validar.StringNaoNula(textSenha.Text))
                {
                    await DisplayAlert(null, "Informe a nova senha de acesso.", "OK");

                    return;
                }

                if (textSenha.Text.Length < 6)
                {
                    await DisplayAlert(null, "A nova senha deve ter pelo menos 6 caracteres.", "OK");

                    return;
                }

                if (!Validar.StringNaoNula(textConfirmarSenha.Text))
                {
                    await DisplayAlert(null, "Confirme a nova senha de acesso.", "OK");

                    return;
                }

                if (!object.Equals(textSenha.Text, textConfirmarSenha.Text))
                {
                    await DisplayAlert(null, "As senhas não conferem.", "OK");

                    return;
                }

                // Only the hash is stored on the user. When the box is unchecked, usuario.Senha
                // keeps its current value.
                usuario.Senha = Validar.SHA1Encode(textSenha.Text);
            }

            try
            {
                usuario.Telefone = textTelefone.Text;
                usuario.Cep = textCep.Text;
                usuario.Rua = textRua.Text;
                usuario.NumeroCasa = textNumeroCasa.Text;
                usuario.Complemento = textComplemento.Text;
                usuario.Bairro = textBairro.Text;
                usuario.Cidade = textCidade.Text;
                usuario.Uf = textUF.Text;
                usuario.CompraPermitida = compra_permitida;

                cancellation = new CancellationTokenSource();

                await Atualizar(usuario, cancellation.Token);
            }
            catch (Exception ex)
            {
                // Any failure in the save path ends here with the spinner hidden and the error
                // frame shown. This includes a cancelled delay in Atualizar.
                Console.WriteLine(ex.Message);

                UserDialogs.Instance.HideLoading();

                frameErro.IsVisible = true;
            }
        }

        private async Task Atualizar(Usuario usuario, CancellationToken cancellation)
        {
            UserDialogs.Instance.ShowLoading("Aguarde...");

            // The server answers true or false. The token lets leaving the page cancel this
            // request.
            var update = await HttpAdapter.PutAsync<bool>("https://api.example", Constantes.PUT_USUARIO(usuario.Id), usuario, cancellation, HttpAdapter.Token);

            if (update)
            {
                Usuario atualizado = await HttpAdapter.GetAsync<Usuario>("https://api.example", Constantes.GET_USUARIO(usuario.Id), HttpAdapter.Token);

                // Only the purchase flag is copied from the server's version, and all other fields
                // keep the values just sent.
                usuario.CompraPermitida = atualizado.CompraPermitida;

                UserDialogs.Instance.HideLoading();

                // Keeps the stored password setting equal to the user's hash, whether it is new or
                // unchanged.
                Settings.Senha = usuario.Senha;

                await DisplayAlert(null, "Informações alteradas com sucesso.", "OK");
            }
            else
            {
                UserDialogs.Instance.HideLoading();

                frameErro.IsVisible = true;

                // The error banner stays up for three seconds. If the page disappears first, the
                // delay throws, and the caller's catch shows the banner again.
                await Task.Delay(3000, cancellation);

                frameErro.IsVisible = false;
            }
        }
    }
}
