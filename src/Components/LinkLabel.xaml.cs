/*
 * A XAML view that shows tappable text, briefly flashes a tap colour, then restores its default
 * colour and raises Tapped. Text and ColorDefault are copied onto the named label and content
 * elements by OnPropertyChanged. ColorTapped is read only while the flash runs. Subscribers hear
 * about a tap only after the flash delay ends.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkLabel : ContentView
    {
        /// <summary>
        /// The default is null and raises no change, so the label keeps whatever the XAML gave it
        /// until Text is set.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
                                                propertyName: nameof(Text),
                                                returnType: typeof(string),
                                                declaringType: typeof(LinkLabel),
                                                defaultValue: default(string),
                                                defaultBindingMode: BindingMode.OneWay
                                            );
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty ColorDefaultProperty = BindableProperty.Create(
                                                propertyName: nameof(ColorDefault),
                                                returnType: typeof(Color),
                                                declaringType: typeof(LinkLabel),
                                                defaultValue: Color.Gray,
                                                defaultBindingMode: BindingMode.OneWay
                                            );
        public Color ColorDefault
        {
            get => (Color)GetValue(ColorDefaultProperty);
            set => SetValue(ColorDefaultProperty, value);
        }


        /// <summary>
        /// Unlike the other two properties, this one has no case in OnPropertyChanged; a new value
        /// is simply read on the next tap.
        /// </summary>
        public static readonly BindableProperty ColorTappedProperty = BindableProperty.Create(
                                                propertyName: nameof(ColorTapped),
                                                returnType: typeof(Color),
                                                declaringType: typeof(LinkLabel),
                                                defaultValue: Color.Blue,
                                                defaultBindingMode: BindingMode.OneWay
                                            );
        public Color ColorTapped
        {
            get => (Color)GetValue(ColorTappedProperty);
            set => SetValue(ColorTappedProperty, value);
        }

        public LinkLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies bindable values onto the XAML elements. Every change to Text also sets the font
        /// size to 20, replacing any size set earlier on the label.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Text):
                    label.Text = Text;
                    label.FontSize = 20;
                    break;
                case nameof(ColorDefault):
                    label.TextColor = ColorDefault;
                    content.BackgroundColor = ColorDefault;
                    break;
            }
        }

        /// <summary>
        /// This is async void because it is an event handler. The await yields to the UI loop, so
        /// the tapped colour stays visible for roughly 100 ms before the defaults come back.
        /// </summary>
        private async void TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            label.TextColor = ColorTapped;
            content.BackgroundColor = ColorTapped;
            await Task.Delay(100);
            label.TextColor = ColorDefault;
            content.BackgroundColor = ColorDefault;
            // Tapped is raised after the colours are reset, so handlers see the control in its
            // default state. Rapid taps each run their own flash and each raise Tapped.
            OnTapped();
        }

        public event EventHandler<EventArgs> Tapped;
        private void OnTapped()
        {
            // A new EventArgs is created for each call; the event carries no data beyond the
            // sender.
            Tapped?.Invoke(this, new EventArgs());
        }
    }
}
