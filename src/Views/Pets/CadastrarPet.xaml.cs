/*
 * Shows a Xamarin.Forms page that registers a new pet for a user or edits an existing one. Each
 * time the page appears it loads the pet reference data (breeds and allergies) over HTTP, fills
 * the pickers and, in edit mode, preloads the fields from the given pet. Picker handlers filter
 * breeds by type, offer a coat-length choice when a breed has two framing values, and reveal a
 * free-text allergy field for "Outra". The button validates the form, builds a Pet and PUTs it
 * when editing or POSTs it when registering; a successful registration also reloads the user and
 * copies it into the shared Usuario object. A CancellationTokenSource field is replaced before
 * each request and cancelled when the page disappears.
 */
using Jarvis.Connections.Http;
using Jarvis.Utils;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastrarPet : ContentPage
    {
        /// <summary>
        /// Holds the source for the most recent request only; OnDisappearing cancels whichever
        /// source is current at that moment.
        /// </summary>
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Full breed list from Sincronizar, kept so the type handler can filter it; it stays null
        /// until Sincronizar succeeds.
        /// </summary>
        private List<Raca> listaRacas;
        /// <summary>
        /// The caller's user object; Cadastrar updates it in place, so the caller's reference sees
        /// the refreshed data and pet list.
        /// </summary>
        private Usuario usuario;
        /// <summary>
        /// Null means registration mode, non-null means edit mode; Editar replaces it with the
        /// saved pet after a successful PUT.
        /// </summary>
        private Pet pet = null;

        public CadastrarPet(Usuario usuario, Pet pet = null)
        {
            InitializeComponent();

            this.usuario = usuario;
            this.pet = pet;

            // In edit mode type and breed are locked and the coat picker is hidden, because
            // Enquadramento is copied from the existing pet instead of being chosen again.
            if (pet != null)
            {
                this.Title = "Editar o PET";
                pickerTipo.IsEnabled = false;
                pickerRaca.IsEnabled = false;
                pickerTamanhoPelo.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs on every appearance, so the reference data is fetched again each time; the pet
        /// fields are filled only after Sincronizar returns, because the IndexOf lookups need the
        /// picker items it sets.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                cancellation = new CancellationTokenSource();
                await Sincronizar(cancellation.Token);

                if (pet != null)
                {
                    // Any TipoPet other than Gato or Cao selects "Outro"; IndexOf gives -1 when a
                    // label is absent, leaving nothing selected.
                    switch (pet.TipoPet)
                    {
                        case TipoPet.Gato:
                            pickerTipo.SelectedIndex = pickerTipo.Items.IndexOf("Gato");
                            break;
                        case TipoPet.Cao:
                            pickerTipo.SelectedIndex = pickerTipo.Items.IndexOf("Cão");
                            break;
                        default:
                            pickerTipo.SelectedIndex = pickerTipo.Items.IndexOf("Outro");
                            break;
                    }

                    // "M" selects Macho, any other non-null value selects Fêmea, and null leaves
                    // the gender picker unselected.
                    if (pet.Genero != null)
                    {
                        if (pet.Genero == "M")
                        {
                            pickerGenero.SelectedIndex = pickerGenero.Items.IndexOf("Macho");
                        }
                        else
                        {
                            pickerGenero.SelectedIndex = pickerGenero.Items.IndexOf("Fêmea");
                        }
                    }

                    textNomePet.Text = pet.Nome;
                    textDataNascimentoPet.Text = pet.DataNascimento.ToString("dd/MM/yyyy");
                    // The breed is matched by its stored name, not by RacaId.
                    pickerRaca.SelectedIndex = pickerRaca.Items.IndexOf(pet.RacaNome);
                    // Agressivo is stored as an int: only 1 checks the box.
                    checkPetAgressivo.Checked = pet.Agressivo == 1 ? true : false;

                    // An allergy found in the list is selected directly; otherwise "Outra" is
                    // selected and the stored text goes into the free-text field.
                    if (pickerAlergia.Items.IndexOf(pet.Alergia) > -1)
                    {
                        pickerAlergia.SelectedItem = pet.Alergia;
                    }
                    else
                    {
                        pickerAlergia.SelectedItem = "Outra";
                        textAlergia.Text = pet.Alergia;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while loading or preloading hides the indicator and shows the error
                // frame instead of leaving the form half-filled.
                System.Console.WriteLine(e.Message);
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Cancelling makes a pending request or the three-second error delay in Cadastrar or
        /// Editar stop with a cancellation exception.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }

            base.OnDisappearing();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // First gate for required fields. The date alert text is reset to the generic message
            // because an earlier attempt may have left "Data inválida" there.
            if (!pickerTipo.IsValid || !textNomePet.IsValid || !textDataNascimentoPet.IsValid || !pickerRaca.IsValid || !pickerAlergia.IsValid)
            {
                textDataNascimentoPet.AlertText = "Este campo é obrigatório";
                pickerTipo.Validate();
                textNomePet.Validate();
                textDataNascimentoPet.Validate();
                pickerRaca.Validate();
                pickerAlergia.Validate();

                return;
            }

            // Required-but-unparseable dates are caught here with their own message, so the later
            // Validate.DateTime(...).Value calls get a value.
            if (!Validate.Date(textDataNascimentoPet.Text))
            {
                textDataNascimentoPet.AlertText = "Data inválida";
                textDataNascimentoPet.AlertIsVisible = true;
                return;
            }

            // The free-text allergy is only required while it is visible, that is, when "Outra" is
            // chosen.
            if (textAlergia.IsVisible && !textAlergia.IsValid)
            {
                return;
            }

            // Runs validation on every field, including gender and coat length, which the first
            // gate does not check.
            pickerTipo.Validate();
            textNomePet.Validate();
            textDataNascimentoPet.Validate();
            pickerRaca.Validate();
            pickerAlergia.Validate();
            pickerTamanhoPelo.Validate();
            pickerGenero.Validate();

            // Coat length only counts when its picker is visible, which happens only when
            // registering a breed with two framing values.
            if (!pickerGenero.IsValid || (pickerTamanhoPelo.IsVisible && !pickerTamanhoPelo.IsValid))
            {
                return;
            }

            if (pet != null)
            {
                try
                {
                    // Id and Enquadramento come from the original pet, since the coat picker is
                    // hidden in edit mode. TipoPet and Genero are read from the anonymous picker
                    // items through dynamic.
                    var petEditado = new Pet
                    {
                        Id = pet.Id,
                        TipoPet = ((dynamic)pickerTipo.SelectedItem).tipo,
                        Genero = ((dynamic)pickerGenero.SelectedItem).tipo,
                        Nome = textNomePet.Text,
                        DataNascimento = Validate.DateTime(textDataNascimentoPet.Text).Value,
                        RacaNome = ((Raca)pickerRaca.SelectedItem).RacaNome,
                        Alergia = textAlergia.IsVisible ? textAlergia.Text : pickerAlergia.SelectedText,
                        Agressivo = checkPetAgressivo.Checked ? 1 : 0,
                        Enquadramento = pet.Enquadramento,
                        ReferenciaId = this.usuario.ReferenciaId,
                        UsuarioId = this.usuario.Id,
                        RacaId = ((Raca)pickerRaca.SelectedItem).Id,
                    };

                    // A fresh source lets OnDisappearing cancel this request.
                    cancellation = new CancellationTokenSource();

                    await Editar(petEditado, cancellation.Token);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    indicador.IsVisible = false;
                    frameErro.IsVisible = true;
                }
            }
            else
            {
                try
                {
                    // Enquadramento falls back to the breed's own value when it has no second coat
                    // size or Enquadramento2 is -1; otherwise it is the coat choice. Example:
                    // Enquadramento 2, Enquadramento2 3 and a non-empty TamanhoPelo2 offer short→2
                    // and long→3, so choosing long stores 3; with Enquadramento2 -1 it stores 2.
                    var novoPet = new Pet
                    {
                        TipoPet = ((dynamic)pickerTipo.SelectedItem).tipo,
                        Genero = ((dynamic)pickerGenero.SelectedItem).tipo,
                        Nome = textNomePet.Text,
                        DataNascimento = Validate.DateTime(textDataNascimentoPet.Text).Value,
                        RacaNome = ((Raca)pickerRaca.SelectedItem).RacaNome,
                        Alergia = textAlergia.IsVisible ? textAlergia.Text : pickerAlergia.SelectedText,
                        Agressivo = checkPetAgressivo.Checked ? 1 : 0,
                        Enquadramento = string.IsNullOrEmpty(((Raca)pickerRaca.SelectedItem).TamanhoPelo2) || ((Raca)pickerRaca.SelectedItem).Enquadramento2 == -1 ? ((Raca)pickerRaca.SelectedItem).Enquadramento : ((dynamic)pickerTamanhoPelo.SelectedItem).enquadramento,
                        ReferenciaId = this.usuario.ReferenciaId,
                        UsuarioId = this.usuario.Id,
                        RacaId = ((Raca)pickerRaca.SelectedItem).Id,
                    };

                    cancellation = new CancellationTokenSource();

                    await Cadastrar(novoPet, cancellation.Token);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    indicador.IsVisible = false;
                    frameErro.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Relabels the breed picker as "Espécie" for Outro or "Raça" otherwise, and narrows its
        /// items to breeds whose TipoPet matches the chosen type. It relies on listaRacas having
        /// been loaded by Sincronizar.
        /// </summary>
        private void PickerTipo_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Jarvis.Components.Xamarin.Forms.Views.Picker;

            if (picker != null)
            {
                dynamic item = picker.SelectedItem;

                if (item != null)
                {
                    if (item.tipo == TipoPet.Outro)
                    {
                        pickerRaca.Title = "Espécie";
                    }
                    else
                    {
                        pickerRaca.Title = "Raça";
                    }

                    pickerRaca.ItemsSource = listaRacas
                        .Where(x => x.TipoPet == item.tipo)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Sets the gender picker's title to the label of the chosen code.
        /// </summary>
        private void PickerGenero_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Jarvis.Components.Xamarin.Forms.Views.Picker;

            if (picker != null)
            {
                dynamic item = picker.SelectedItem;

                if (item != null)
                {
                    if (item.tipo == "M")
                    {
                        pickerGenero.Title = "Macho";
                    }
                    else
                    {
                        pickerGenero.Title = "Fêmea";
                    }
                }
            }
        }

        /// <summary>
        /// A breed with a second coat size and an Enquadramento2 other than -1 gets a short/long
        /// choice carrying each framing value. Otherwise the picker is emptied and hidden, so
        /// Button_Clicked skips its validation and uses the breed's own Enquadramento.
        /// </summary>
        private void PickerRaca_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Jarvis.Components.Xamarin.Forms.Views.Picker;

            if (picker != null)
            {
                var item = picker.SelectedItem as Raca;

                if (item != null)
                {
                    if (!string.IsNullOrEmpty(item.TamanhoPelo2) && !item.Enquadramento2.Equals(-1))
                    {
                        pickerTamanhoPelo.ItemsSource = new[]
                        {
                            new { tamanho = "Pelo curto", enquadramento = item.Enquadramento},
                            new { tamanho = "Pelo longo", enquadramento = item.Enquadramento2}
                        }.ToList();

                        pickerTamanhoPelo.IsVisible = pet == null;
                    }
                    else
                    {
                        pickerTamanhoPelo.ItemsSource = null;
                        pickerTamanhoPelo.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The comparison with "Outra" is exact and case-sensitive; any other selection hides the
        /// free-text field.
        /// </summary>
        private void PickerAlergia_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Jarvis.Components.Xamarin.Forms.Views.Picker;

            if (picker != null)
            {
                if(picker.SelectedItem.ToString().Equals("Outra"))
                {
                    textAlergia.IsVisible = true;
                }
                else
                {
                    textAlergia.IsVisible = false;
                }
            }
        }

        #region Requests

        /// <summary>
        /// On a null result the indicator is hidden and the error frame shown, and the pickers keep
        /// whatever items they had. On success the type codes 0, 1 and 3 and the gender codes "M"
        /// and "F" become the tipo values later copied into Pet. The same breed list is both the
        /// picker source and listaRacas.
        /// </summary>
        private async Task Sincronizar(CancellationToken cancellation)
        {
            indicador.IsRunning = true;

            var result = await HttpAdapter.GetAsync<InformacoesPet>(
                "https://api.example",
                "/api/informacoes/pets",
                cancellation);

            if (result == null)
            {
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
            }
            else
            {
                pickerTipo.ItemsSource = new[]
                {
                    new { tipo = 0, nome = "Gato" },
                    new { tipo = 1, nome = "Cão" },
                    new { tipo = 3, nome = "Outro" }
                }.ToList();

                pickerGenero.ItemsSource = new[]
                {
                    new { tipo = "M", nome = "Macho" },
                    new { tipo = "F", nome = "Fêmea" }
                }.ToList();

                pickerRaca.ItemsSource = listaRacas = result.Racas;

                pickerAlergia.ItemsSource = result.Alergias;

                indicador.IsRunning = false;
            }
        }

        /// <summary>
        /// POSTs the new pet with the stored auth token. On success it reloads the user and copies
        /// every field into this.usuario before showing the alert and returning to the root page. A
        /// null reload is skipped and navigation still happens.
        /// </summary>
        private async Task Cadastrar(Pet pet, CancellationToken cancellation)
        {
            indicador.IsRunning = true;

            var result = await HttpAdapter.PostAsync<bool>(
                "https://api.example",
                "/api/pets/cadastrar/",
                pet,
                cancellation,
                HttpAdapter.Token);

            if (result)
            {
                #region Get Usuario

                Usuario usuario = await HttpAdapter.GetAsync<Usuario>(
                "https://api.example",
                Constantes.GET_USUARIO(this.usuario.Id),
                HttpAdapter.Token);

                if (usuario != null)
                {
                    this.usuario.Id = usuario.Id;
                    this.usuario.Nome = usuario.Nome;
                    this.usuario.Cpf = usuario.Cpf;
                    this.usuario.DataNascimento = usuario.DataNascimento;
                    this.usuario.Telefone = usuario.Telefone;
                    this.usuario.Celular = usuario.Celular;
                    this.usuario.Cep = usuario.Cep;
                    this.usuario.Rua = usuario.Rua;
                    this.usuario.NumeroCasa = usuario.NumeroCasa;
                    this.usuario.Complemento = usuario.Complemento;
                    this.usuario.Bairro = usuario.Bairro;
                    this.usuario.Cidade = usuario.Cidade;
                    this.usuario.Uf = usuario.Uf;
                    this.usuario.Observacao = usuario.Observacao;
                    this.usuario.Email = usuario.Email;
                    this.usuario.Senha = usuario.Senha;
                    this.usuario.TipoConta = usuario.TipoConta;
                    this.usuario.CompraPermitida = usuario.CompraPermitida;
                    this.usuario.PossuiCartaoAtivo = usuario.PossuiCartaoAtivo;
                    this.usuario.CadastroConcluido = usuario.CadastroConcluido;
                    this.usuario.DistanciaMaxima = usuario.DistanciaMaxima;
                    this.usuario.ReferenciaId = usuario.ReferenciaId;
                    // The pet collection is cleared and refilled, not replaced, so the object held
                    // by this.usuario keeps the same collection instance.
                    this.usuario.Pet.Clear();
                    foreach (var r in usuario.Pet)
                    {
                        this.usuario.Pet.Add(r);
                    }
                }

                #endregion

                indicador.IsRunning = false;
                await DisplayAlert(null, "Pet cadastrado com sucesso.", "OK");
                await Navigation.PopToRootAsync();
            }
            else
            {
                // On failure the error frame stays for three seconds before the indicator comes
                // back; cancellation during the delay ends the method before the reset.
                indicador.IsVisible = false;
                frameErro.IsVisible = true;

                await Task.Delay(3000, cancellation);

                frameErro.IsVisible = false;
                indicador.IsRunning = false;
                indicador.IsVisible = true;
            }
        }

        /// <summary>
        /// PUTs the edited pet. On success it shows the alert, keeps the saved pet in this.pet and
        /// returns to the root page; on failure it shows the error frame for three seconds, the
        /// same way Cadastrar does.
        /// </summary>
        private async Task Editar(Pet pet, CancellationToken cancellation)
        {
            indicador.IsRunning = true;

            var result = await HttpAdapter.PutAsync<bool>(
                "https://api.example",
                "/api/pets/editar/",
                pet,
                cancellation,
                HttpAdapter.Token);

            if (result)
            {
                await DisplayAlert(null, "Dados atualizados com sucesso.", "OK");
                this.pet = pet;
                await Navigation.PopToRootAsync();
            }
            else
            {
                indicador.IsVisible = false;
                frameErro.IsVisible = true;

                await Task.Delay(3000, cancellation);

                frameErro.IsVisible = false;
                indicador.IsRunning = false;
                indicador.IsVisible = true;
            }
        }

        #endregion
    }
}
