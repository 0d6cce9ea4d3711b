// Stand-in for the Microcharts package: the charts hold their entries and settings; drawing them is the renderer's.
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public enum LineMode
    {
        None,
        Spline,
        Straight
    }

    public enum PointMode
    {
        None,
        Circle,
        Square
    }

    public enum LabelMode
    {
        None,
        LeftAndRight,
        RightOnly
    }

    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// One value of a chart with its labels and colours.
    /// </summary>
    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            this.Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; }

        public SKColor ValueLabelColor { get; set; }
    }

    /// <summary>
    /// The entries and settings every chart has.
    /// </summary>
    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }

        public float LabelTextSize { get; set; }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }
    }

    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; }

        public PointMode PointMode { get; set; }
    }

    public class BarChart : Chart
    {
        public Orientation LabelOrientation { get; set; }

        public Orientation ValueLabelOrientation { get; set; }
    }

    public class PieChart : Chart
    {
        public LabelMode LabelMode { get; set; }
    }

    public class DonutChart : Chart
    {
        public float HoleRadius { get; set; }

        public LabelMode LabelMode { get; set; }
    }
}
