using Xamarin.Forms;

namespace Plugin.Iconize
{
    /// <summary>
    /// A toolbar item that shows one icon by its key; drawing the glyph is the renderer's.
    /// </summary>
    public class IconToolbarItem : ToolbarItem
    {
        public static new readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconToolbarItem), null);

        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconToolbarItem), Color.Default);

        public new string Icon
        {
            get { return (string)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public Color IconColor
        {
            get { return (Color)this.GetValue(IconColorProperty); }
            set { this.SetValue(IconColorProperty, value); }
        }
    }
}
