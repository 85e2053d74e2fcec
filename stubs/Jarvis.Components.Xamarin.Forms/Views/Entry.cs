// Stand-in for Jarvis' Entry: a text field with an optional digit mask and a red alert line shown when Validate fails.
using System;
using System.Text;

namespace Jarvis.Components.Xamarin.Forms.Views
{
    public class Entry : global::Xamarin.Forms.ContentView
    {
        public static readonly global::Xamarin.Forms.BindableProperty TextProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), "", global::Xamarin.Forms.BindingMode.TwoWay,
                coerceValue: (b, v) => ((Entry)b).Mascarar((string)v),
                propertyChanged: (b, o, n) => ((Entry)b).TextoMudou((string)o, (string)n));

        public static readonly global::Xamarin.Forms.BindableProperty PlaceholderProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(Entry),
                propertyChanged: (b, o, n) => ((Entry)b).entrada.Placeholder = (string)n);

        public static readonly global::Xamarin.Forms.BindableProperty KeyboardTypeProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(KeyboardType), typeof(global::Xamarin.Forms.Keyboard), typeof(Entry), global::Xamarin.Forms.Keyboard.Default,
                propertyChanged: (b, o, n) => ((Entry)b).entrada.Keyboard = (global::Xamarin.Forms.Keyboard)n);

        public static readonly global::Xamarin.Forms.BindableProperty IsPasswordProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), false,
                propertyChanged: (b, o, n) => ((Entry)b).entrada.IsPassword = (bool)n);

        public static readonly global::Xamarin.Forms.BindableProperty MaskedProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Masked), typeof(string), typeof(Entry));

        public static readonly global::Xamarin.Forms.BindableProperty AlertTextProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(AlertText), typeof(string), typeof(Entry), "Este campo é obrigatório",
                propertyChanged: (b, o, n) => ((Entry)b).alerta.Text = (string)n);

        public static readonly global::Xamarin.Forms.BindableProperty AlertIsVisibleProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(AlertIsVisible), typeof(bool), typeof(Entry), false,
                propertyChanged: (b, o, n) => ((Entry)b).alerta.IsVisible = (bool)n);

        readonly global::Xamarin.Forms.Entry entrada = new global::Xamarin.Forms.Entry { Text = "" };
        readonly global::Xamarin.Forms.Label alerta = new global::Xamarin.Forms.Label
        {
            Text = "Este campo é obrigatório",
            TextColor = global::Xamarin.Forms.Color.Red,
            FontSize = 12,
            IsVisible = false
        };

        public event EventHandler<global::Xamarin.Forms.TextChangedEventArgs> TextChanged;

        public Entry()
        {
            entrada.TextChanged += (s, e) =>
            {
                Text = e.NewTextValue;
                if (entrada.Text != Text)
                    entrada.Text = Text;
            };
            Content = new global::Xamarin.Forms.StackLayout { Spacing = 0, Children = { entrada, alerta } };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public global::Xamarin.Forms.Keyboard KeyboardType
        {
            get => (global::Xamarin.Forms.Keyboard)GetValue(KeyboardTypeProperty);
            set => SetValue(KeyboardTypeProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public string Masked
        {
            get => (string)GetValue(MaskedProperty);
            set => SetValue(MaskedProperty, value);
        }

        public string AlertText
        {
            get => (string)GetValue(AlertTextProperty);
            set => SetValue(AlertTextProperty, value);
        }

        public bool AlertIsVisible
        {
            get => (bool)GetValue(AlertIsVisibleProperty);
            set => SetValue(AlertIsVisibleProperty, value);
        }

        public bool IsValid => !string.IsNullOrEmpty(Text);

        public bool Validate()
        {
            AlertIsVisible = !IsValid;
            return IsValid;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                entrada.IsEnabled = IsEnabled;
        }

        string Mascarar(string texto)
        {
            texto = texto ?? "";
            if (string.IsNullOrEmpty(Masked))
                return texto;
            var digitos = new StringBuilder();
            foreach (var c in texto)
                if (char.IsDigit(c))
                    digitos.Append(c);
            var resultado = new StringBuilder();
            var usados = 0;
            foreach (var m in Masked)
            {
                if (usados == digitos.Length)
                    break;
                resultado.Append(m == '#' ? digitos[usados++] : m);
            }
            return resultado.ToString();
        }

        void TextoMudou(string antigo, string novo)
        {
            AlertIsVisible = false;
            entrada.Text = novo;
            TextChanged?.Invoke(this, new global::Xamarin.Forms.TextChangedEventArgs(antigo, novo));
        }
    }
}
