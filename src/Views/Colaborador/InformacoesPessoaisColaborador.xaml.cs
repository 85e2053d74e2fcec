/*
 * Edits the Usuario passed in, which the form binds to, and saves it through an HTTP PUT,
 * optionally setting a new password first. A click checks the password fields, swaps Senha for its
 * SHA-1 hash and calls Atualizar with a token that leaving the page cancels.
 */
using Acr.UserDialogs;
using Jarvis.Connections.Http;
using QuabeRio.Components;
using QuabeRio.Helpers;
using QuabeRio.Models;
using QuabeRio.Utils;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Views.Colaborador
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InformacoesPessoaisColaborador : ContentPage
	{

		/// <summary>
		/// A new source is made on each click, and OnDisappearing cancels the latest one, so a
		/// pending update is dropped when the page is left.
		/// </summary>
		private CancellationTokenSource cancellation;
		private Usuario usuario;

		public InformacoesPessoaisColaborador(Usuario usuario)
		{
			InitializeComponent();
			this.usuario = usuario;
			// Because the form binds to this same instance, what is typed there is what the PUT
			// sends.
			BindingContext = usuario;
		}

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
			if (checkBoxNovaSenha.Checked)
			{
				if (!Validar.StringNaoNula(textSenha.Text))
				{
					await DisplayAlert(null, "Informe a nova senha de acesso.", "OK");
					return;
				}
				// For example, "abc12" (5 characters) is refused and "abc123" (6) passes.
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
				if (!textSenha.Text.Equals(textConfirmarSenha.Text))
				{
					await DisplayAlert(null, "As senhas não conferem.", "OK");
					return;
				}
				usuario.Senha = Validar.SHA1Encode(textSenha.Text);
			}
			try
			{
				cancellation = new CancellationTokenSource();
				await Atualizar(usuario, cancellation.Token);
			}
			catch (Exception ex)
			{
				// Failures, cancellation included, are only logged, and the user sees no alert.
				Console.WriteLine(ex.Message);
			}
		}

		private async System.Threading.Tasks.Task Atualizar(Usuario usuario, CancellationToken cancellation)
		{
			UserDialogs.Instance.ShowLoading("Conectando...");
			var result = await HttpAdapter.PutAsync<bool>("https://api.example",
															Constantes.PUT_COLABORADOR(usuario.Id),
															usuario,
															cancellation,
															HttpAdapter.Token);
			UserDialogs.Instance.HideLoading();
			if (result)
			{
				// This also runs when no new password was entered, which stores the hash the user
				// already had.
				Settings.Senha = usuario.Senha;
				await DisplayAlert(null, "Informações alteradas com sucesso.", "OK");
			}
			else
			{
				await DisplayAlert(null, "Erro ao alterar a senha. Por favor, tente novamente.", "OK");
			}
		}
	}
}
