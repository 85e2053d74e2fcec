/*
 * A XAML radio-style control that keeps its state in bindable Text, Checked and two colours, and
 * draws its marks with SkiaSharp. One paint handler draws an empty ring in ColorUnchecked, the
 * other draws a ring with a centre dot in ColorChecked. Checked binds two-way by default so a page
 * can read the value back. OnPropertyChanged takes no action for Text or Checked, so nothing in
 * this code repaints the marks when they change. A list selection handler clears the selection and
 * hides the list.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeRio.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioGroup : ContentView
    {
        /// <summary>
        /// The default is the literal word "Text" rather than null, so an unbound control shows
        /// that placeholder wherever Text is displayed.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
                                                propertyName: nameof(Text),
                                                returnType: typeof(string),
                                                declaringType: typeof(RadioGroup),
                                                defaultValue: "Text",
                                                defaultBindingMode: BindingMode.OneWay
                                            );
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// TwoWay by default, so a value set on the control flows back to the bound source without
        /// the page asking for it.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
                                                propertyName: nameof(Checked),
                                                returnType: typeof(bool),
                                                declaringType: typeof(RadioGroup),
                                                defaultValue: false,
                                                defaultBindingMode: BindingMode.TwoWay
                                            );
        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        /// <summary>
        /// Gray is the default for the checked mark and black for the unchecked one. Both colours
        /// are read only when a canvas paints.
        /// </summary>
        public static readonly BindableProperty ColorCheckedProperty = BindableProperty.Create(
                                                propertyName: nameof(ColorChecked),
                                                returnType: typeof(Color),
                                                declaringType: typeof(RadioGroup),
                                                defaultValue: Color.Gray,
                                                defaultBindingMode: BindingMode.OneWay
                                            );
        public Color ColorChecked
        {
            get => (Color)GetValue(ColorCheckedProperty);
            set => SetValue(ColorCheckedProperty, value);
        }

        public static readonly BindableProperty ColorUncheckedProperty = BindableProperty.Create(
                                                propertyName: nameof(ColorUnchecked),
                                                returnType: typeof(Color),
                                                declaringType: typeof(RadioGroup),
                                                defaultValue: Color.Black,
                                                defaultBindingMode: BindingMode.OneWay
                                            );
        public Color ColorUnchecked
        {
            get => (Color)GetValue(ColorUncheckedProperty);
            set => SetValue(ColorUncheckedProperty, value);
        }

        public RadioGroup()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Both cases break without doing anything, so this override behaves exactly like the base
        /// call alone.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Text):
                    break;
                case nameof(Checked):
                    break;
            }            
        }

        /// <summary>
        /// Draws the unselected mark as a ring in ColorUnchecked, centred and scaled to half the
        /// canvas's smaller side.
        /// </summary>
        private void OnCanvasViewPaintSurfaceUnchecked(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
        {
            SkiaSharp.SKImageInfo info = e.Info;
            SkiaSharp.SKCanvas canvas = e.Surface.Canvas;

            // Create circle
            using SkiaSharp.SKPath circle = SkiaSharp.SKPath.ParseSvgPathData("M12,20A8,8 0 0,1 4,12A8,8 0 0,1 12,4A8,8 0 0,1 20,12A8,8 0 0,1 12,20M12,2A10,10 0 0,0 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12A10,10 0 0,0 12,2Z");
            using SkiaSharp.SKPaint strokePaint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Fill,
                Color = SkiaSharp.SKColor.Parse(ColorUnchecked.ToHex()),
                IsAntialias = true,
            };

            // Bounds are in the path's own units. The outer circle has radius 10 around (12,12),
            // so it spans 2 to 22 on each axis and the bounds are 20 by 20.
            circle.GetBounds(out SkiaSharp.SKRect pathBounds);
            // Canvas transforms act on the path in reverse order: its centre first moves to the
            // origin, then it is scaled, then it moves to the canvas centre.
            canvas.Translate(info.Width / 2, info.Height / 2);
            // Example: a 100 by 60 pixel canvas gives min(100/20, 60/20) = 3, halved to 1.5, so
            // the 20-unit ring is drawn 30 pixels wide, half the smaller side. The bounds are
            // float, so the division is done in floating point.
            canvas.Scale(0.5f * Math.Min(info.Width / pathBounds.Width, info.Height / pathBounds.Height));
            canvas.Translate(-pathBounds.MidX, -pathBounds.MidY);

            // The outer and inner circles run in opposite directions, so the default nonzero fill
            // paints only the band between them as a ring and leaves the middle empty.
            canvas.DrawPath(circle, strokePaint);
        }

        /// <summary>
        /// Same as the unchecked mark plus a filled centre dot, in ColorChecked. The transforms
        /// must stay identical so both marks line up when swapped.
        /// </summary>
        private void OnCanvasViewPaintSurfaceChecked(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
        {
            SkiaSharp.SKImageInfo info = e.Info;
            SkiaSharp.SKCanvas canvas = e.Surface.Canvas;

            // Create circle
            using SkiaSharp.SKPath circle = SkiaSharp.SKPath.ParseSvgPathData("M12,20A8,8 0 0,1 4,12A8,8 0 0,1 12,4A8,8 0 0,1 20,12A8,8 0 0,1 12,20M12,2A10,10 0 0,0 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12A10,10 0 0,0 12,2M12,7A5,5 0 0,0 7,12A5,5 0 0,0 12,17A5,5 0 0,0 17,12A5,5 0 0,0 12,7Z");
            using SkiaSharp.SKPaint strokePaint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Fill,
                Color = SkiaSharp.SKColor.Parse(ColorChecked.ToHex()),
                IsAntialias = true,
            };

            // These bounds match the unchecked path because the added dot, of radius 5 around
            // (12,12), lies inside the outer circle. Scale and offset therefore come out the same.
            circle.GetBounds(out SkiaSharp.SKRect pathBounds);
            canvas.Translate(info.Width / 2, info.Height / 2);
            canvas.Scale(0.5f * Math.Min(info.Width / pathBounds.Width, info.Height / pathBounds.Height));
            canvas.Translate(-pathBounds.MidX, -pathBounds.MidY);

            // The dot runs in the same direction as the outer circle, so under the nonzero rule it
            // is filled inside the ring's hole.
            canvas.DrawPath(circle, strokePaint);
        }               

        /// <summary>
        /// Clearing SelectedItem lets the same row raise this event again if it is picked later.
        /// The list is then hidden after each pick.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listview = sender as ListView;
            // The cast yields null for any other sender type, and then nothing happens.
            if (listview != null)
            {
                listview.SelectedItem = null;
                listview.IsVisible = false;
            }
        }

        private class Grupo
        {
        }
    }
}
