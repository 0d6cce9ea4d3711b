// Stand-in for the Microcharts.Forms package: a view that holds the chart bound to it; drawing it is the renderer's.
using Xamarin.Forms;

namespace Microcharts.Forms
{
    /// <summary>
    /// Shows a chart; pages bind its Chart property.
    /// </summary>
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView), null);

        public Chart Chart
        {
            get { return (Chart)this.GetValue(ChartProperty); }
            set { this.SetValue(ChartProperty, value); }
        }
    }
}
