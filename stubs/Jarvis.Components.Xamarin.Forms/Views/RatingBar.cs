// Stand-in for Jarvis' RatingBar: five tappable stars ("★" up to Value, "☆" after); tapping the n-th sets Value to n.
namespace Jarvis.Components.Xamarin.Forms.Views
{
    public class RatingBar : global::Xamarin.Forms.StackLayout
    {
        public static readonly global::Xamarin.Forms.BindableProperty ValueProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Value), typeof(int), typeof(RatingBar), 0, global::Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RatingBar)b).Pintar());

        public static readonly global::Xamarin.Forms.BindableProperty SizeProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Size), typeof(double), typeof(RatingBar), 24.0,
                propertyChanged: (b, o, n) => ((RatingBar)b).Pintar());

        public RatingBar()
        {
            Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
            for (var i = 1; i <= 5; i++)
            {
                var indice = i;
                var estrela = new global::Xamarin.Forms.Label { TextColor = global::Xamarin.Forms.Color.Orange };
                var toque = new global::Xamarin.Forms.TapGestureRecognizer();
                toque.Tapped += (s, e) => Value = indice;
                estrela.GestureRecognizers.Add(toque);
                Children.Add(estrela);
            }
            Pintar();
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        void Pintar()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                var estrela = (global::Xamarin.Forms.Label)Children[i];
                estrela.Text = i < Value ? "★" : "☆";
                estrela.FontSize = Size;
            }
        }
    }
}
