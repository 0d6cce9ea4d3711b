/*
 * An Image that stores which icon to show, in what colour and at what size, as bindable properties
 * so XAML, styles and bindings can set them. Icon defaults to null, IconColor to Color.Default and
 * IconSize to 24.
 */
using Xamarin.Forms;

namespace Plugin.Iconize
{
    /// <summary>
    /// An image that shows one icon by its key; drawing the glyph is the renderer's.
    /// </summary>
    public class IconImage : Image
    {
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconImage), null);

        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconImage), Color.Default);

        public static readonly BindableProperty IconSizeProperty =
            BindableProperty.Create(nameof(IconSize), typeof(double), typeof(IconImage), 24d);

        /// <summary>
        /// The wrapper reads and writes through GetValue and SetValue, so it and a binding on
        /// IconProperty see the same value.
        /// </summary>
        public string Icon
        {
            get { return (string)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public Color IconColor
        {
            get { return (Color)this.GetValue(IconColorProperty); }
            set { this.SetValue(IconColorProperty, value); }
        }

        public double IconSize
        {
            get { return (double)this.GetValue(IconSizeProperty); }
            set { this.SetValue(IconSizeProperty, value); }
        }
    }
}
