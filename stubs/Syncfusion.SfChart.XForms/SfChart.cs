// Stand-in for Syncfusion's SfChart (Syncfusion.SfChart.XForms, a paid licence): plain
// Xamarin.Forms elements holding the axes, behaviours and series with their bound data; there is
// no renderer here, so nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ChartColorPalette { Metro, Custom }

    public enum ZoomMode { X, Y, XY }

    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double open, double high, double low, double close)
        {
            XValue = xValue;
            Open = open;
            High = high;
            Low = low;
            Close = close;
        }

        public object XValue { get; set; }

        public double Open { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public double Close { get; set; }
    }

    public class ChartGradientStop
    {
        public float Offset { get; set; }

        public Color Color { get; set; }
    }

    public class ChartGradientColor
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public List<ChartGradientStop> GradientStops { get; } = new List<ChartGradientStop>();
    }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }

        public List<ChartGradientColor> CustomGradientColors { get; } = new List<ChartGradientColor>();
    }

    public class ChartAxisLabelStyle : Element
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ChartAxisLabelStyle), Color.Default);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public string LabelFormat { get; set; }
    }

    public class ChartAxis : Element
    {
        public bool IsVisible { get; set; } = true;

        public bool ShowMajorGridLines { get; set; } = true;

        public bool OpposedPosition { get; set; }

        public double LabelRotationAngle { get; set; }

        public ChartAxisLabelStyle LabelStyle { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(NumericalAxis));

        /// <summary>
        /// Stored only; no axis range is computed here, whereas Syncfusion starts the axis at
        /// Minimum when it is set.
        /// </summary>
        public double? Minimum { get => (double?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    }

    public class DateTimeAxis : ChartAxis
    {
    }

    public class ChartBehavior : Element
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public ZoomMode ZoomMode { get; set; }

        /// <summary>
        /// Zooming is a renderer's work; no renderer runs here, so there is no view to zoom.
        /// </summary>
        public void ZoomByRange(ChartAxis axis, double start, double end)
        {
        }
    }

    public class ChartSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public string XBindingPath { get; set; }

        /// <summary>
        /// Stored only; nothing animates or shows a tooltip in this stub, unlike Syncfusion's
        /// series.
        /// </summary>
        public bool EnableAnimation { get; set; }

        public bool EnableTooltip { get; set; }

        /// <summary>
        /// Stored only; the palette and gradient colours are never applied here, unlike Syncfusion,
        /// which paints the series with them.
        /// </summary>
        public ChartColorModel ColorModel { get; set; }
    }

    public class SplineAreaSeries : ChartSeries
    {
        public string YBindingPath { get; set; }

        public Color StrokeColor { get; set; }

        public double StrokeWidth { get; set; }
    }

    public class CandleSeries : ChartSeries
    {
        public static readonly BindableProperty BearFillColorProperty = BindableProperty.Create(nameof(BearFillColor), typeof(Color), typeof(CandleSeries), Color.Default);

        public static readonly BindableProperty BullFillColorProperty = BindableProperty.Create(nameof(BullFillColor), typeof(Color), typeof(CandleSeries), Color.Default);

        public Color BearFillColor { get => (Color)GetValue(BearFillColorProperty); set => SetValue(BearFillColorProperty, value); }

        public Color BullFillColor { get => (Color)GetValue(BullFillColorProperty); set => SetValue(BullFillColorProperty, value); }

        /// <summary>
        /// These hold binding paths that this stub never reads from the items, while Syncfusion
        /// reads each item's open, high, low and close through them to draw the candles.
        /// </summary>
        public string Open { get; set; }

        public string High { get; set; }

        public string Low { get; set; }

        public string Close { get; set; }

        public bool EnableSolidCandles { get; set; }
    }

    /// <summary>
    /// Hands its binding context to the axes and series, which bind against the chart's data.
    /// </summary>
    [ContentProperty(nameof(Series))]
    public class SfChart : View
    {
        ChartAxis primaryAxis;
        ChartAxis secondaryAxis;

        public SfChart()
        {
            Series.CollectionChanged += (s, e) => Adopt(e.NewItems);
            ChartBehaviors.CollectionChanged += (s, e) => Adopt(e.NewItems);
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();

        public ChartAxis PrimaryAxis { get => primaryAxis; set => Adopt(new[] { primaryAxis = value }); }

        public ChartAxis SecondaryAxis { get => secondaryAxis; set => Adopt(new[] { secondaryAxis = value }); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Adopt(Series);
            Adopt(new[] { primaryAxis, secondaryAxis });
        }

        void Adopt(IList elements)
        {
            foreach (Element element in elements ?? new Element[0])
            {
                if (element == null)
                    continue;
                element.Parent = this;
                SetInheritedBindingContext(element, BindingContext);
            }
        }
    }
}
