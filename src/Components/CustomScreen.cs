/*
 * Lays out a vertically centred column of the horizontal logo, scaled to fit, above a centred
 * white welcome label, with 32 units of spacing and padding. It has no properties or bindings, so
 * the text or image changes only here.
 */
using Xamarin.Forms;

namespace QuabeRio.Components
{
    /// <summary>
    /// The introduction's last slide: the logo and a welcome, before ENTRAR.
    /// </summary>
    public class CustomScreen : ContentView
    {
        public CustomScreen()
        {
            Content = new StackLayout
            {
                Spacing = 32,
                Padding = 32,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image { Source = "logo_horizontal_min.png", Aspect = Aspect.AspectFit },
                    new Label
                    {
                        Text = "Tudo pronto! Cuidamos do seu filhote com carinho.",
                        TextColor = Color.White,
                        FontSize = 22,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }
            };
        }
    }
}
