// Stand-in for DLToolkit's FlowListView: a ListView of the items (columns are layout only); a row tap raises FlowItemTapped.
using System;
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView),
                propertyChanged: (b, o, n) => ((FlowListView)b).ItemsSource = (IEnumerable)n);

        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView),
                propertyChanged: (b, o, n) => ((FlowListView)b).ItemTemplate = new DataTemplate(() =>
                {
                    var conteudo = ((DataTemplate)n).CreateContent();
                    return conteudo is View view ? new ViewCell { View = view } : conteudo;
                }));

        /// <summary>
        /// Stored but never read here: each item gets a row of its own, whereas DLToolkit's
        /// FlowListView places this many items side by side in each row.
        /// </summary>
        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1);

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public FlowListView() => ItemTapped += (s, e) => FlowItemTapped?.Invoke(this, e);

        public IEnumerable FlowItemsSource
        {
            get => (IEnumerable)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public int FlowColumnCount
        {
            get => (int)GetValue(FlowColumnCountProperty);
            set => SetValue(FlowColumnCountProperty, value);
        }
    }
}
