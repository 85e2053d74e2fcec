/*
 * Lets a user finish their registration and optionally add one pet. On appearing, Sincronizar
 * copies some of the user's fields into the form and loads the pet options from the server.
 * TextChanged fills the address from a postal-code lookup, and the picker handlers narrow or
 * reveal dependent fields. Button_Clicked validates the personal, address and pet groups in that
 * order and sends the assembled user with a PUT. On success it reloads the user and copies the
 * result into the instance it was given. The shared fields listaRacas and cepValido link these
 * steps.
 */
using Acr.UserDialogs;
using Jarvis.Utils;
using QuabeRio.Enums;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Usuarios
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContinuarCadastro : ContentPage
	{
        /// <summary>
        /// The instance supplied by the caller. Button_Clicked changes its fields in place after a
        /// successful reload, so any code holding the same reference sees the server's copy.
        /// </summary>
        private Usuario usuario;
        /// <summary>
        /// The full breed list that Sincronizar stores. PickerTipo_SelectedIndexChanged filters it
        /// for the chosen type, so it stays null until the pet information has loaded.
        /// </summary>
        private List<Raca> listaRacas;
        private Page page;
        /// <summary>
        /// Set to true only by a successful lookup of a 9-character postal code. Any other text
        /// resets it to false, and Button_Clicked reads it to decide whether to warn about the
        /// code.
        /// </summary>
        private bool cepValido = false;

        public ContinuarCadastro(Usuario usuario, Page page)
        {
            InitializeComponent();

            this.usuario = usuario;
            this.page = page;
        }

        /// <summary>
        /// Sincronizar is awaited before the base call and runs on every appearance. Each return to
        /// this page therefore copies the name, email, phone and postal code from usuario back into
        /// the form and reloads all pickers.
        /// </summary>
        protected override async void OnAppearing()
        {
            await Sincronizar();
            base.OnAppearing();
        }

        /// <summary>
        /// Runs on every keystroke in the postal-code entry. A lookup happens only when the text is
        /// exactly 9 characters long. For example, typing the ninth character starts one lookup,
        /// and deleting a character afterwards clears the filled-in address.
        /// </summary>
        private async void TextChanged(object sender, TextChangedEventArgs e)
        {
            Jarvis.Components.Xamarin.Forms.Views.Entry entry = sender as Jarvis.Components.Xamarin.Forms.Views.Entry;
            if (entry != null && entry.Text?.Length == 9)
            {
                try
                {
                    UserDialogs.Instance.ShowLoading("Aguarde...");

                    // Any exception thrown by the lookup or its request, whatever the cause, ends
                    // in the catch block below and is reported as a code that was not found.
                    ViaCep.ViaCepResponse response = await new ViaCep().Make(entry.Text);

                    UserDialogs.Instance.HideLoading();

                    textRua.Text = response.logradouro;
                    textBairro.Text = response.bairro;
                    textCidade.Text = response.localidade;
                    textUF.Text = response.uf;
                    // The number and complement belong to the previous address, so they are
                    // cleared whenever a new lookup fills the street, district, city and state.
                    textComplemento.Text = "";
                    textNumeroCasa.Text = "";

                    cepValido = true;
                }
                catch (Exception)
                {
                    // The loading dialog is hidden here as well, because the exception skips the
                    // HideLoading call in the try block.
                    UserDialogs.Instance.HideLoading();

                    await DisplayAlert(null, "CEP não encontrado", "OK");

                    cepValido = false;
                }
            }
            else
            {
                // Any length other than 9, including null text, clears every address field. This
                // stops a stale address from staying next to a partial code.
                textRua.Text = "";
                textBairro.Text = "";
                textCidade.Text = "";
                textUF.Text = "";
                textComplemento.Text = "";
                textNumeroCasa.Text = "";

                cepValido = false;
            }
        }

        /// <summary>
        /// The selected item is one of the anonymous objects built in Sincronizar and is read
        /// dynamically. The breed picker is refilled with only the breeds whose TipoPet equals its
        /// tipo value, 0 or 1.
        /// </summary>
        private void PickerTipo_SelectedIndexChanged(object sender, EventArgs e)
        {
            Jarvis.Components.Xamarin.Forms.Views.Picker picker = sender as Jarvis.Components.Xamarin.Forms.Views.Picker;
            if(picker != null)
            {
                dynamic selectedItem = picker.SelectedItem;
                if (selectedItem != null)
                    pickerRaca.ItemsSource = listaRacas.Where(x => x.TipoPet == selectedItem.tipo).ToList();
            }
        }

        /// <summary>
        /// Shows the coat-length picker only when the breed has a second coat length and
        /// Enquadramento2 is not -1. Each option carries the breed's enquadramento value for that
        /// length, and Button_Clicked reads that value later.
        /// </summary>
        private void PickerRaca_SelectedIndexChanged(object sender, EventArgs e)
        {
            Jarvis.Components.Xamarin.Forms.Views.Picker picker = sender as Jarvis.Components.Xamarin.Forms.Views.Picker;
            if (picker != null)
            {
                Raca raca = picker.SelectedItem as Raca;
                if (raca != null)
                {
                    if (!string.IsNullOrEmpty(raca.TamanhoPelo2) && !raca.Enquadramento2.Equals(-1))
                    {
                        pickerTamanhoPelo.ItemsSource = new List<dynamic>()
                        {
                            new { tamanho = "Pelo curto", enquadramento = raca.Enquadramento },
                            new { tamanho = "Pelo longo", enquadramento = raca.Enquadramento2 }
                        }.ToList();

                        pickerTamanhoPelo.IsVisible = true;
                    }
                    else
                    {
                        // Clearing the options as well as hiding the picker stops a coat length
                        // from a previously chosen breed from remaining selectable.
                        pickerTamanhoPelo.ItemsSource = null;
                        pickerTamanhoPelo.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the free-text allergy entry only when the chosen item's string is "Outra".
        /// Button_Clicked uses its visibility to decide which allergy value is sent.
        /// </summary>
        private void PickerAlergia_SelectedIndexChanged(object sender, EventArgs e)
        {
            Jarvis.Components.Xamarin.Forms.Views.Picker picker = sender as Jarvis.Components.Xamarin.Forms.Views.Picker;
            if (picker != null)
            {
                if (picker.SelectedItem.ToString().Equals("Outra"))
                    textAlergia.IsVisible = true;
                else
                    textAlergia.IsVisible = false;
            }
        }

        /// <summary>
        /// Checks run in a fixed order. When a group fails, Validate is called on its fields to
        /// show their alerts, the view scrolls to the group's first field, and the method returns
        /// before anything is sent.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // IsValid covers the required-field rules. The date format is checked separately in
            // the next branch, so that branch only runs once all three fields pass.
            if (!textNome.IsValid || !textDataNascimento.IsValid || !textTelefone.IsValid)
            {
                textNome.Validate();
                textDataNascimento.Validate();
                textTelefone.Validate();

                await scroll.ScrollToAsync(textNome, ScrollToPosition.Start, true);
                return;
            }
            else if (!Validate.Date(textDataNascimento.Text))
            {
                textNome.Validate();
                textTelefone.Validate();

                // A custom message replaces the field's usual alert text when the date is present
                // but Validate.Date rejects it.
                textDataNascimento.AlertText = "Data inválida";
                textDataNascimento.AlertIsVisible = true;

                await scroll.ScrollToAsync(textDataNascimento, ScrollToPosition.Start, true);
                return;
            }
            else
            {
                textNome.Validate();
                textDataNascimento.Validate();
                textTelefone.Validate();
            }

            // The street, district, city and state are normally filled by TextChanged, so this
            // check usually fails when the postal-code lookup did not succeed.
            if (!textCep.IsValid || !textRua.IsValid || !textBairro.IsValid || !textCidade.IsValid || !textUF.IsValid)
            {
                textCep.Validate();
                textRua.Validate();
                textBairro.Validate();
                textCidade.Validate();
                textUF.Validate();

                await scroll.ScrollToAsync(textCep, ScrollToPosition.Start, true);
                return;
            }

            // An empty or whitespace-only house number is sent as "SN".
            if (string.IsNullOrEmpty(textNumeroCasa.Text?.Trim()))
                textNumeroCasa.Text = "SN";

            // An unconfirmed or missing postal code only shows a notice. Execution still continues
            // to the pet checks and the send.
            if (textCep.Text == null || !cepValido)
                await DisplayAlert(null, "Ooops! Em seu CEP ainda não tem atendimento. Manda uma mensagem pra gente (11 90000-0000)! Faremos o possível para te atender! 🙂", "OK");
            else
            {
                textCep.Validate();
                textRua.Validate();
                textBairro.Validate();
                textCidade.Validate();
                textUF.Validate();
            }

            // The pet fields are checked and a pet is added only while this checkbox is checked.
            if (checkCadastrarPet.Checked)
            {
                if (!pickerTipo.IsValid || !textNomePet.IsValid || !textDataNascimentoPet.IsValid || !pickerRaca.IsValid || !pickerCor.IsValid || !pickerPeso.IsValid || !pickerAlergia.IsValid)
                {
                    // The alert text is reset here because the invalid-date branch below may have
                    // replaced it on an earlier attempt.
                    textDataNascimentoPet.AlertText = "Este campo é obrigatório";

                    pickerTipo.Validate();
                    textNomePet.Validate();
                    textDataNascimentoPet.Validate();
                    pickerRaca.Validate();
                    pickerCor.Validate();
                    pickerPeso.Validate();
                    pickerAlergia.Validate();

                    await scroll.ScrollToAsync(pickerTipo, ScrollToPosition.Start, true);
                    return;
                }
                else if (!Validate.Date(textDataNascimentoPet.Text))
                {
                    textDataNascimentoPet.AlertText = "Data inválida";
                    textDataNascimentoPet.AlertIsVisible = true;

                    await scroll.ScrollToAsync(textDataNascimentoPet, ScrollToPosition.Start, true);
                    return;
                }
                else if(!string.IsNullOrEmpty((pickerRaca.SelectedItem as Raca).TamanhoPelo2) && !(pickerRaca.SelectedItem as Raca).Enquadramento2.Equals(-1) && !pickerTamanhoPelo.IsValid)
                {
                    // Coat length is required only under the same two-length condition that
                    // PickerRaca_SelectedIndexChanged uses. This branch scrolls to the picker
                    // without calling Validate on it.
                    await scroll.ScrollToAsync(pickerTamanhoPelo, ScrollToPosition.Start, true);
                    return;
                }
                else if (textAlergia.IsVisible && !textAlergia.IsValid)
                {
                    // The free-text allergy entry is required only while it is visible, that is,
                    // after "Outra" was chosen.
                    await scroll.ScrollToAsync(textAlergia, ScrollToPosition.Start, true);
                    return;
                }
                else
                {
                    // This is reached only when every pet check passes, and it also runs Validate
                    // on the coat-length picker.
                    pickerTipo.Validate();
                    textNomePet.Validate();
                    textDataNascimentoPet.Validate();
                    pickerRaca.Validate();
                    pickerCor.Validate();
                    pickerPeso.Validate();
                    pickerAlergia.Validate();
                    pickerTamanhoPelo.Validate();
                }
            }

            UserDialogs.Instance.ShowLoading("Enviando...");

            // A new object holds only the edited fields plus Id, so the shared usuario stays
            // unchanged unless the server later accepts the data and the reload succeeds.
            Usuario auxUsuario = new Usuario()
            {
                Id = usuario.Id,
                Nome = textNome.Text,
                Email = textEmail.Text,
                DataNascimento = Validate.DateTime(textDataNascimento.Text),
                Telefone = textTelefone.Text,
                Cep = textCep.Text,
                Rua = textRua.Text,
                NumeroCasa = textNumeroCasa.Text,
                Complemento = textComplemento.Text,
                Bairro = textBairro.Text,
                Cidade = textCidade.Text,
                Uf = textUF.Text,
            };

            if (checkCadastrarPet.Checked)
            {
                // Enquadramento comes from the breed itself unless the breed offers two coat
                // lengths, in which case it comes from the chosen coat option. For example, a
                // breed with TamanhoPelo2 set and Enquadramento2 = 3 sends 3 when "Pelo longo" is
                // chosen. Agressivo is sent as 1 or 0.
                auxUsuario.Pet.Add(new Pet()
                {
                    TipoPet = (int)((dynamic)pickerTipo.SelectedItem).tipo,
                    Nome = textNomePet.Text,
                    DataNascimento = Validate.DateTime(textDataNascimentoPet.Text).Value,
                    RacaNome = (pickerRaca.SelectedItem as Raca).RacaNome,
                    Cor = pickerCor.SelectedText,
                    Peso = pickerPeso.SelectedText,
                    Alergia = textAlergia.IsVisible ? textAlergia.Text : pickerAlergia.SelectedText,
                    Agressivo = checkPetAgressivo.Checked ? 1 : 0,
                    Enquadramento = (string.IsNullOrEmpty((pickerRaca.SelectedItem as Raca).TamanhoPelo2) || (pickerRaca.SelectedItem as Raca).Enquadramento2.Equals(-1)) ? (pickerRaca.SelectedItem as Raca).Enquadramento : (int)((dynamic)pickerTamanhoPelo.SelectedItem).enquadramento,
                    ReferenciaId = usuario.ReferenciaId,
                    RacaId = (pickerRaca.SelectedItem as Raca).Id
                });
            }

            // The path is built from the user's Id and the request carries the stored token. The
            // result is a CadastrarUsuario value that the switch below examines.
            CadastrarUsuario cadastrarResult = await Jarvis.Connections.Http.HttpAdapter.PutAsync<CadastrarUsuario>("https://api.example", Constantes.PUT_CONTINUAR_CADASTRO(auxUsuario.Id), auxUsuario, Jarvis.Connections.Http.HttpAdapter.Token);

            UserDialogs.Instance.HideLoading();

            // The default branch catches any result not named here and shows a message about the
            // internet connection.
            switch (cadastrarResult)
            {
                case CadastrarUsuario.ERRO:
                    await DisplayAlert(null, "Não foi possível completar o cadastro. Por favor, verifique se os dados informados estão corretos ou entre em contato com o suporte informando o ocorrido.", "OK");
                    break;
                case CadastrarUsuario.CPF_EXISTENTE:
                    await DisplayAlert(null, "CPF já cadastrado. Por favor, utilize outro CPF e tente novamente.", "OK");
                    break;
                case CadastrarUsuario.EXCEPTION:
                    await DisplayAlert(null, "Não foi possível completar o cadastro. Por favor, entre em contato com o suporte informando o ocorrido.", "OK");
                    break;
                case CadastrarUsuario.SUCESSO:
                case CadastrarUsuario.SUCESSO_CEP_NAO_ATENDIDO:
                    // Both success values lead to the same reload. They differ only in the final
                    // message shown.
                    UserDialogs.Instance.ShowLoading("Carregando...");

                    // The user is fetched again by the original Id, so the local copy matches what
                    // the server stored and not what the form sent.
                    auxUsuario = await Jarvis.Connections.Http.HttpAdapter.GetAsync<Usuario>("https://api.example", Constantes.GET_USUARIO(usuario.Id), Jarvis.Connections.Http.HttpAdapter.Token);

                    UserDialogs.Instance.HideLoading();

                    if (auxUsuario != null)
                    {
                        // Each field is copied onto the existing instance instead of replacing the
                        // reference, which keeps the caller's object current.
                        usuario.Id = auxUsuario.Id;
                        usuario.Nome = auxUsuario.Nome;
                        usuario.Cpf = auxUsuario.Cpf;
                        usuario.DataNascimento = auxUsuario.DataNascimento;
                        usuario.Telefone = auxUsuario.Telefone;
                        usuario.Celular = auxUsuario.Celular;
                        usuario.Cep = auxUsuario.Cep;
                        usuario.Rua = auxUsuario.Rua;
                        usuario.NumeroCasa = auxUsuario.NumeroCasa;
                        usuario.Complemento = auxUsuario.Complemento;
                        usuario.Bairro = auxUsuario.Bairro;
                        usuario.Cidade = auxUsuario.Cidade;
                        usuario.Uf = auxUsuario.Uf;
                        usuario.Observacao = auxUsuario.Observacao;
                        usuario.Email = auxUsuario.Email;
                        usuario.Senha = auxUsuario.Senha;
                        usuario.TipoConta = auxUsuario.TipoConta;
                        usuario.CompraPermitida = auxUsuario.CompraPermitida;
                        usuario.PossuiCartaoAtivo = auxUsuario.PossuiCartaoAtivo;
                        usuario.CadastroConcluido = auxUsuario.CadastroConcluido;
                        usuario.DistanciaMaxima = auxUsuario.DistanciaMaxima;
                        usuario.ReferenciaId = auxUsuario.ReferenciaId;

                        // The pet list is emptied and refilled from the reloaded user, so it holds
                        // exactly the server's pets.
                        usuario.Pet.Clear();
                        foreach (Pet p in auxUsuario.Pet)
                        {
                            usuario.Pet.Add(p);
                        }

                        if (cadastrarResult == CadastrarUsuario.SUCESSO)
                            await DisplayAlert(null, "Cadastro concluído com sucesso.", "OK");
                        else
                            await DisplayAlert(null, "Cadastro concluído, porém em seu CEP ainda não tem atendimento. Manda uma mensagem pra gente (11 90000-0000)! Faremos o possível para te atender! 🙂", "OK");

                        // The page is popped only after the reload succeeds and the message has
                        // been dismissed.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // A failed reload is handled as an expired session: the token is cleared
                        // and the navigation stack is rebuilt with only the login page.
                        await DisplayAlert(null, "Por favor, faça login novamente para recarregar as informações.", "OK");

                        Jarvis.Connections.Http.HttpAdapter.Token = null;

                        // The count is read once before the loop. For example, with [A, B, this]
                        // the first two passes remove A and B. On the third pass only this page is
                        // left, so Login is pushed before this page is removed, which ends with
                        // [Login].
                        var count = Navigation.NavigationStack.Count;

                        for (int i = 0; i < count; i++)
                        {
                            Page p = Navigation.NavigationStack[0];
                            if (Navigation.NavigationStack.Count == 1)
                            {
                                await Navigation.PushAsync(new Login());
                                Navigation.RemovePage(p);
                            }
                            else
                                Navigation.RemovePage(p);
                        }
                    }
                    break;
                default:
                    await DisplayAlert(null, "Não foi possível completar o cadastro. Por favor, verifique sua conexão com a internet e tente novamente.", "OK");
                    break;
            }
        }

        /// <summary>
        /// Only the name, email, phone and postal code are copied into the form. The pet options
        /// are fetched without a token. If that request returns null, the user is alerted and the
        /// page is popped, and no picker receives any items.
        /// </summary>
        private async Task Sincronizar()
        {
            UserDialogs.Instance.ShowLoading("Conectando...");

            textNome.Text = usuario.Nome;
            textEmail.Text = usuario.Email;
            textTelefone.Text = usuario.Telefone;
            textCep.Text = usuario.Cep;

            InformacoesPet informacoesPet = await Jarvis.Connections.Http.HttpAdapter.GetAsync<InformacoesPet>("https://api.example", "/api/informacoes/pets");

            UserDialogs.Instance.HideLoading();

            if (informacoesPet == null)
            {
                await DisplayAlert(null, "Não foi possível carregar as informações do servidor. Por favor, tente novamente.", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                // A fixed list of two types. Its tipo values are compared with Raca.TipoPet when a
                // type is chosen.
                pickerTipo.ItemsSource = new List<dynamic>()
                {
                    new { tipo = 0, nome = "Gato"},
                    new { tipo = 1, nome = "Cão"},
                }.ToList();

                // The chained assignment stores the full list for later filtering. The breed
                // picker shows every breed until a type is chosen.
                pickerRaca.ItemsSource = listaRacas = informacoesPet.Racas;

                pickerCor.ItemsSource = informacoesPet.Cores;

                pickerPeso.ItemsSource = informacoesPet.Pesos;

                pickerAlergia.ItemsSource = informacoesPet.Alergias;
            }
        }
    }
}
