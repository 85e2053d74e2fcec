// Stand-in for Jarvis' CheckBox: a box mark ("☑"/"☐") and a text; tapping it toggles Checked, Unchecked is its inverse.
namespace Jarvis.Components.Xamarin.Forms.Views
{
    public class CheckBox : global::Xamarin.Forms.StackLayout
    {
        public static readonly global::Xamarin.Forms.BindableProperty TextProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox),
                propertyChanged: (b, o, n) => ((CheckBox)b).texto.Text = (string)n);

        public static readonly global::Xamarin.Forms.BindableProperty CheckedProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckBox), false, global::Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CheckBox)b).Marcar((bool)n));

        public static readonly global::Xamarin.Forms.BindableProperty UncheckedProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Unchecked), typeof(bool), typeof(CheckBox), true, global::Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CheckBox)b).Checked = !(bool)n);

        readonly global::Xamarin.Forms.Label caixa = new global::Xamarin.Forms.Label { Text = "☐", FontSize = 20, TextColor = global::Xamarin.Forms.Color.Gray };
        readonly global::Xamarin.Forms.Label texto = new global::Xamarin.Forms.Label { TextColor = global::Xamarin.Forms.Color.Gray, VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center };

        public CheckBox()
        {
            Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
            Children.Add(caixa);
            Children.Add(texto);
            var toque = new global::Xamarin.Forms.TapGestureRecognizer();
            toque.Tapped += (s, e) => Checked = !Checked;
            GestureRecognizers.Add(toque);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public bool Unchecked
        {
            get => (bool)GetValue(UncheckedProperty);
            set => SetValue(UncheckedProperty, value);
        }

        void Marcar(bool marcado)
        {
            caixa.Text = marcado ? "☑" : "☐";
            Unchecked = !marcado;
        }
    }
}
