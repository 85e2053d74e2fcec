// Stand-in for CarouselView.FormsPlugin's CarouselViewControl: shows the view at Position among ItemsSource.
using System;
using System.Collections;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselViewControl),
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).Mostrar());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).PosicaoMudou((int)n),
                coerceValue: (b, v) => ((CarouselViewControl)b).ItemsSource is IList l ? Math.Max(0, Math.Min((int)v, l.Count - 1)) : v);

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        public CarouselViewControl()
        {
            foreach (var direcao in new[] { SwipeDirection.Left, SwipeDirection.Right })
            {
                var swipe = new SwipeGestureRecognizer { Direction = direcao };
                swipe.Swiped += (s, e) => Position += e.Direction == SwipeDirection.Left ? 1 : -1;
                GestureRecognizers.Add(swipe);
            }
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Only the item at Position is shown, and only if it is itself a View, whereas the
        /// plugin's control lays out every item and can build their views from an ItemTemplate.
        /// </summary>
        void Mostrar() => Content = ItemsSource != null && Position < ItemsSource.Count ? ItemsSource[Position] as View : null;

        void PosicaoMudou(int posicao)
        {
            Mostrar();
            Scrolled?.Invoke(this, new ScrolledEventArgs(posicao * Math.Max(0, Width), 0));
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = posicao });
        }
    }
}
