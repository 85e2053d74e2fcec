/*
 * Builds a tappable check box from two gray labels in a row: one shows a box glyph for Checked,
 * the other shows Text. Both values are bindable properties. Their change callbacks copy the new
 * value into the matching label, so each label only ever changes through those callbacks.
 */
using Xamarin.Forms;

namespace QuabeRio.Components
{
    /// <summary>
    /// A box and its text; a tap anywhere on it toggles Checked.
    /// </summary>
    public class CheckBox : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
                                                propertyName: nameof(Text),
                                                returnType: typeof(string),
                                                declaringType: typeof(CheckBox),
                                                defaultValue: default(string),
                                                propertyChanged: (b, o, n) => ((CheckBox)b).texto.Text = (string)n
                                            );
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Two-way by default, so a tap's toggle reaches a bound view model even when the binding
        /// asks for no mode.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
                                                propertyName: nameof(Checked),
                                                returnType: typeof(bool),
                                                declaringType: typeof(CheckBox),
                                                defaultValue: false,
                                                defaultBindingMode: BindingMode.TwoWay,
                                                propertyChanged: (b, o, n) => ((CheckBox)b).AtualizarMarca()
                                            );
        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        private readonly Label marca = new Label { TextColor = Color.Gray, FontSize = 24, VerticalTextAlignment = TextAlignment.Center };
        private readonly Label texto = new Label { TextColor = Color.Gray, FontSize = 18, VerticalTextAlignment = TextAlignment.Center };

        public CheckBox()
        {
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8, Children = { marca, texto } };
            // The command goes through the Checked setter, so a tap runs the change callback and,
            // under a two-way binding, writes back to the source.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });
            // The change callback fires only when Checked actually changes, so without this call
            // the default false would leave the glyph label empty.
            AtualizarMarca();
        }

        private void AtualizarMarca() => marca.Text = Checked ? "☑" : "☐";
    }
}
