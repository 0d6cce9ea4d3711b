// Stand-in for the Xamarin.CommunityToolkit package: an Expander that shows its header and shows or hides its content.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Stacks the header above the content; the content is visible only while IsExpanded is true.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: OnIsExpandedChanged);

        public Expander()
        {
            this.Spacing = 0;
        }

        public View Header
        {
            get { return (View)this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public View Content
        {
            get { return (View)this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        private static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            expander.Children.Clear();
            if (expander.Header != null)
            {
                expander.Children.Add(expander.Header);
            }

            if (expander.Content != null)
            {
                expander.Content.IsVisible = expander.IsExpanded;
                expander.Children.Add(expander.Content);
            }
        }

        /// <summary>
        /// Nothing here toggles IsExpanded or animates. The toolkit's Expander flips IsExpanded
        /// when its header is tapped; this stub only shows or hides the content when something else
        /// sets IsExpanded.
        /// </summary>
        private static void OnIsExpandedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            if (expander.Content != null)
            {
                expander.Content.IsVisible = (bool)newValue;
            }
        }
    }
}
