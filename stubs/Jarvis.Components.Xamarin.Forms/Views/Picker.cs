// Stand-in for Jarvis' Picker: a Picker showing the property named by Display, with a required-choice check.
namespace Jarvis.Components.Xamarin.Forms.Views
{
    public class Picker : global::Xamarin.Forms.Picker
    {
        public static readonly global::Xamarin.Forms.BindableProperty DisplayProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Display), typeof(string), typeof(Picker),
                propertyChanged: (b, o, n) => ((Picker)b).ItemDisplayBinding = string.IsNullOrEmpty((string)n) ? null : new global::Xamarin.Forms.Binding((string)n));

        public static readonly global::Xamarin.Forms.BindableProperty AlertTextProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(AlertText), typeof(string), typeof(Picker), "Este campo é obrigatório");

        public static readonly global::Xamarin.Forms.BindableProperty AlertIsVisibleProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(AlertIsVisible), typeof(bool), typeof(Picker), false,
                propertyChanged: (b, o, n) => ((Picker)b).TitleColor = (bool)n ? global::Xamarin.Forms.Color.Red : global::Xamarin.Forms.Color.Default);

        public Picker() => SelectedIndexChanged += (s, e) => AlertIsVisible = false;

        public string Display
        {
            get => (string)GetValue(DisplayProperty);
            set => SetValue(DisplayProperty, value);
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

        public bool IsValid => SelectedIndex >= 0;

        public string SelectedText => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

        public bool Validate()
        {
            AlertIsVisible = !IsValid;
            return IsValid;
        }
    }
}
