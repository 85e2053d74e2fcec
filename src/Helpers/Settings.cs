using Xamarin.Forms;

namespace QuabeRio.Helpers
{
    /// <summary>
    /// The signed-in e-mail and hashed password, kept in the application's properties and saved
    /// on every change; null removes the value.
    /// </summary>
    public static class Settings
    {
        public static string Email
        {
            get => Ler(nameof(Email));
            set => Gravar(nameof(Email), value);
        }

        public static string Senha
        {
            get => Ler(nameof(Senha));
            set => Gravar(nameof(Senha), value);
        }

        static string Ler(string chave) => Application.Current.Properties.TryGetValue(chave, out var valor) ? valor as string : null;

        static void Gravar(string chave, string valor)
        {
            if (valor == null)
                Application.Current.Properties.Remove(chave);
            else
                Application.Current.Properties[chave] = valor;

            Application.Current.SavePropertiesAsync();
        }
    }
}
