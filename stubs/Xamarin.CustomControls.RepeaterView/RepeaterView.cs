// Stand-in for Xamarin.CustomControls.RepeaterView: a StackLayout with one child per item, following collection changes.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Xamarin.CustomControls
{
    public class RepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView),
                propertyChanged: (b, o, n) => ((RepeaterView)b).TrocarFonte(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView),
                propertyChanged: (b, o, n) => ((RepeaterView)b).Montar());

        public static readonly BindableProperty ShowSeparatorProperty =
            BindableProperty.Create(nameof(ShowSeparator), typeof(bool), typeof(RepeaterView), false,
                propertyChanged: (b, o, n) => ((RepeaterView)b).Montar());

        public static readonly BindableProperty SeparatorHeightProperty =
            BindableProperty.Create(nameof(SeparatorHeight), typeof(double), typeof(RepeaterView), 1.0,
                propertyChanged: (b, o, n) => ((RepeaterView)b).Montar());

        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(RepeaterView), Color.Default,
                propertyChanged: (b, o, n) => ((RepeaterView)b).Montar());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public bool ShowSeparator
        {
            get => (bool)GetValue(ShowSeparatorProperty);
            set => SetValue(ShowSeparatorProperty, value);
        }

        public double SeparatorHeight
        {
            get => (double)GetValue(SeparatorHeightProperty);
            set => SetValue(SeparatorHeightProperty, value);
        }

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }

        void TrocarFonte(INotifyCollectionChanged antiga, INotifyCollectionChanged nova)
        {
            if (antiga != null) antiga.CollectionChanged -= ColecaoMudou;
            if (nova != null) nova.CollectionChanged += ColecaoMudou;
            Montar();
        }

        void ColecaoMudou(object sender, NotifyCollectionChangedEventArgs e) => Montar();

        void Montar()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                if (ShowSeparator && Children.Count > 0)
                    Children.Add(new BoxView { HeightRequest = SeparatorHeight, Color = SeparatorColor });
                var conteudo = ItemTemplate.CreateContent();
                var view = conteudo is ViewCell cell ? cell.View : conteudo as View;
                if (view == null) continue;
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
