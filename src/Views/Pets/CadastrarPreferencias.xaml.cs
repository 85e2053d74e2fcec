/*
 * Lets the user view and edit a pet's care preferences (accessory, accessory colour, perfume, bath
 * period and place, grooming period, notes) and send them to a remote API. When the page appears,
 * Sincronizar fetches the perfume list over HTTP, fills the pickers and the colour grid, gives the
 * pet an empty PreferenciaPet if it has none, and loads the stored values into the controls.
 * Tapping a colour updates the preview and the shared cor field. The save button copies the
 * control values back into pet.PreferenciaPet, and Atualizar sends them with a PUT. Each load and
 * save creates a new CancellationTokenSource in the shared cancellation field, which
 * OnDisappearing cancels.
 */
using System;
using System.Collections.Generic;
using Jarvis.Connections.Http;
using QuabeRio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Pets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastrarPreferencias : ContentPage
    {
        /// <summary>
        /// Pairs the hex string that is stored as the preference with the parsed Color shown in the
        /// grid.
        /// </summary>
        class ListaCor
        {
            public string nome { get; set; }
            public Color cor { get; set; }
        }
        /// <summary>
        /// Fixed palette bound to the colour grid by Sincronizar; each nome is the same hex string
        /// given to FromHex, so a stored colour can be parsed again when the page reloads.
        /// </summary>
        List<ListaCor> lista_cor = new List<ListaCor>
        {
            new ListaCor { nome = "#FF99FF", cor = Color.FromHex("#FF99FF")},
            new ListaCor {nome = "#FE0000", cor = Color.FromHex("#FE0000")},
            new ListaCor {nome = "#FFC000", cor = Color.FromHex("#FFC000")},
            new ListaCor {nome = "#FFFF01", cor = Color.FromHex("#FFFF01")},
            new ListaCor {nome = "#92D14F", cor = Color.FromHex("#92D14F")},
            new ListaCor {nome = "#01AFF0", cor = Color.FromHex("#01AFF0")},
            new ListaCor {nome = "#7030A0", cor = Color.FromHex("#7030A0")},
            new ListaCor {nome = "#000000", cor = Color.FromHex("#000000")},
            new ListaCor {nome = "#D9D9D9", cor = Color.FromHex("#D9D9D9")},
            new ListaCor {nome = "#948B54", cor = Color.FromHex("#948B54")},
            new ListaCor {nome = "#FFFFFF", cor = Color.FromHex("#FFFFFF")},
        };
        // Variável que armazena o nome da cor selecionada, depois é atribuída ao objeto PreferenciaPet
        string cor = "#FFFFFF";
        /// <summary>
        /// Saved in CorAcessorio when the colour checkbox is unchecked; Sincronizar treats exactly
        /// this text as checkbox off.
        /// </summary>
        const string COR_SEM_PREFERENCIA = "Sem preferência";
        /// <summary>
        /// Replaced on every load and save, so only the most recent source is cancelled when the
        /// page disappears.
        /// </summary>
        System.Threading.CancellationTokenSource cancellation;
        /// <summary>
        /// Sincronizar may attach a new PreferenciaPet to this object, and Button_Clicked then
        /// edits that object in place.
        /// </summary>
        Pet pet;
        public CadastrarPreferencias(Pet pet)
        {
            InitializeComponent();
            this.pet = pet;
        }

        /// <summary>
        /// The base call runs only after the load finishes or fails; any exception, including a
        /// cancelled request, hides the spinner and shows the error frame.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                cancellation = new System.Threading.CancellationTokenSource();
                await Sincronizar(cancellation.Token);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Stops any request or delay still running from a load or save when the user leaves the
        /// page.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }
            base.OnDisappearing();
        }

        void OnFlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as ListaCor;
            if (item != null)
            {
                viewCor.BackgroundColor = item.cor;
                // Only the hex text is kept; it is saved only if the colour checkbox is checked.
                cor = item.nome;
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {

                // Edits the pet's own preference object rather than a copy, so the pet keeps the
                // new values even before the request completes.
                PreferenciaPet preferencia = pet.PreferenciaPet;
                // An unselected picker gives null through ?.ToString().
                preferencia.Acessorio = pickerAcessorios.SelectedItem?.ToString();
                preferencia.CorAcessorio = checkBoxEscolherCor.Checked ? cor : COR_SEM_PREFERENCIA;
                preferencia.Perfume = pickerPerfumes.SelectedItem?.ToString();
                preferencia.PeriodoBanho = pickerBanho.SelectedItem?.ToString();
                preferencia.LocalBanho = pickerLocalBanho.SelectedItem?.ToString();
                preferencia.PeriodoTosa = pickerTosa.SelectedItem?.ToString();
                preferencia.Observacao = textObservacoes.Text;
                cancellation = new System.Threading.CancellationTokenSource();
                await Atualizar(preferencia, cancellation.Token);
            }
            catch (Exception erro)
            {
                Console.WriteLine(erro.Message);
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
            }
        }

        async System.Threading.Tasks.Task Sincronizar(System.Threading.CancellationToken cancellation)
        {
            indicador.IsRunning = true;
            // A null result counts as a failed load, and the pickers are left empty.
            List<Perfume> perfumes = await HttpAdapter.GetAsync<List<Perfume>>("https://api.example", "/api/informacoes/perfumes", cancellation);

            if (perfumes == null) 
            {
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
                return;
            }
            List<string> LISTA_PERFUMES = new List<string>();
            foreach(var perfume in perfumes)
            {
                LISTA_PERFUMES.Add(perfume.Nome);
            }
            pickerPerfumes.ItemsSource = LISTA_PERFUMES;

            pickerAcessorios.ItemsSource = new List<string>{"Colocar laços", "Colocar gravata", "Colocar laços e gravata", "Nenhum"};
            pickerBanho.ItemsSource = new List<string>{"Semanal", "Quinzenal", "Mensal", "Outro *", "Nenhum"};
            pickerLocalBanho.ItemsSource = new List<string>{"Tanque", "Chuveiro", "Outro *"};
            pickerTosa.ItemsSource = new List<string>{ "Mensal", "Trimestral", "Semestral", "Outro *", "Nenhum"};
            listaCor.FlowItemsSource = lista_cor;
            // With a pet, every control is preset from its stored preference; a new preference
            // starts linked to the pet's Id.
            if (pet != null)
            {
                if (pet.PreferenciaPet == null)
                {
                    pet.PreferenciaPet = new PreferenciaPet();
                    pet.PreferenciaPet.PetId = pet.Id;
                }
                pickerPerfumes.SelectedItem = pet.PreferenciaPet.Perfume;
                pickerAcessorios.SelectedItem = pet.PreferenciaPet.Acessorio;
                pickerBanho.SelectedItem = pet.PreferenciaPet.PeriodoBanho;
                pickerLocalBanho.SelectedItem = pet.PreferenciaPet.LocalBanho;
                pickerTosa.SelectedItem = pet.PreferenciaPet.PeriodoTosa;
                // With no stored colour, the default white hex is used, and cor gets the same
                // value, so saving without tapping a colour keeps it.
                viewCor.BackgroundColor = Color.FromHex(pet.PreferenciaPet.CorAcessorio ?? cor);
                cor = pet.PreferenciaPet.CorAcessorio ?? cor;
                textObservacoes.Text = pet.PreferenciaPet.Observacao;
                // The checkbox is on for any stored value other than the sentinel, including null.
                checkBoxEscolherCor.Checked = pet.PreferenciaPet.CorAcessorio == COR_SEM_PREFERENCIA ? false : true;
            }
            indicador.IsRunning = false;
        }
        
        async System.Threading.Tasks.Task Atualizar(PreferenciaPet preferencia, System.Threading.CancellationToken cancellation)
        {
            indicador.IsRunning = true;
            // Sends the whole preference with the session token; true means the update was
            // accepted.
            bool atualizado = await HttpAdapter.PutAsync<bool>("https://api.example", "/api/pets/atualizar_preferencia", preferencia, cancellation, HttpAdapter.Token);
           
            if (atualizado)
            {
                indicador.IsRunning = false;
                await DisplayAlert(null, "Preferências atualizadas.", "OK");
                // On success the alert is shown and closed first, then the stack returns to its
                // root page.
                await Navigation.PopToRootAsync();
            }
            else
            {
                // Shows the error frame for three seconds, then brings the spinner back; if the
                // page disappears during the wait, the cancelled delay throws, and Button_Clicked
                // catches it.
                indicador.IsVisible = false;
                frameErro.IsVisible = true;
                await System.Threading.Tasks.Task.Delay(3000, cancellation);
                frameErro.IsVisible = false;
                indicador.IsRunning = false;
                indicador.IsVisible = true;
            }
        }
    }
}
