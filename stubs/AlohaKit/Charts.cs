// Stand-in for AlohaKit's charts (AlohaKit.Controls.BaseChart, BarChart, MultiBarChart, MultiLineChartView).
// Plain views holding what XAML and code set on them; nothing is drawn on this machine.
using AlohaKit.Enums;
using AlohaKit.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace AlohaKit.Controls;

public abstract class BaseChart : View
{
    static BindableProperty Create<T>(string name, T defaultValue = default) => BindableProperty.Create(name, typeof(T), typeof(BaseChart), defaultValue);

    public static readonly BindableProperty EntriesProperty = Create<IList<ChartItem>>(nameof(Entries));
    public static readonly BindableProperty AxisLinesColorProperty = Create<Color>(nameof(AxisLinesColor));
    public static readonly BindableProperty AxisLinesFontSizeProperty = Create<float>(nameof(AxisLinesFontSize));
    public static readonly BindableProperty AxisLinesStrokeSizeProperty = Create<float>(nameof(AxisLinesStrokeSize));
    public static readonly BindableProperty ChartMarginProperty = Create<float>(nameof(ChartMargin));
    public static readonly BindableProperty DisplayHorizontalAxisLinesProperty = Create<bool>(nameof(DisplayHorizontalAxisLines));
    public static readonly BindableProperty DisplayVerticalAxisLinesProperty = Create<bool>(nameof(DisplayVerticalAxisLines));
    public static readonly BindableProperty EnableEntryAnimationsProperty = Create<bool>(nameof(EnableEntryAnimations));
    public static readonly BindableProperty FontColorProperty = Create<Color>(nameof(FontColor));
    public static readonly BindableProperty FontSizeProperty = Create<float>(nameof(FontSize));
    public static readonly BindableProperty FooterLabelsFontColorProperty = Create<Color>(nameof(FooterLabelsFontColor));
    public static readonly BindableProperty FooterLabelsMarginProperty = Create<float>(nameof(FooterLabelsMargin));
    public static readonly BindableProperty FooterLabelsTextSizeProperty = Create<float>(nameof(FooterLabelsTextSize));
    public static readonly BindableProperty HeaderValuesMarginProperty = Create<float>(nameof(HeaderValuesMargin));
    public static readonly BindableProperty IsLabelTextTruncationEnabledProperty = Create<bool>(nameof(IsLabelTextTruncationEnabled));
    public static readonly BindableProperty ItemSeparationMarginProperty = Create<float>(nameof(ItemSeparationMargin));
    public static readonly BindableProperty PathsColorOpacityProperty = Create<float>(nameof(PathsColorOpacity));
    public static readonly BindableProperty ReanimateOnPropertyChangedProperty = Create<bool>(nameof(ReanimateOnPropertyChanged));

    public IList<ChartItem> Entries { get => (IList<ChartItem>)GetValue(EntriesProperty); set => SetValue(EntriesProperty, value); }
    public Color AxisLinesColor { get => (Color)GetValue(AxisLinesColorProperty); set => SetValue(AxisLinesColorProperty, value); }
    public float AxisLinesFontSize { get => (float)GetValue(AxisLinesFontSizeProperty); set => SetValue(AxisLinesFontSizeProperty, value); }
    public float AxisLinesStrokeSize { get => (float)GetValue(AxisLinesStrokeSizeProperty); set => SetValue(AxisLinesStrokeSizeProperty, value); }
    public float ChartMargin { get => (float)GetValue(ChartMarginProperty); set => SetValue(ChartMarginProperty, value); }
    public bool DisplayHorizontalAxisLines { get => (bool)GetValue(DisplayHorizontalAxisLinesProperty); set => SetValue(DisplayHorizontalAxisLinesProperty, value); }
    public bool DisplayVerticalAxisLines { get => (bool)GetValue(DisplayVerticalAxisLinesProperty); set => SetValue(DisplayVerticalAxisLinesProperty, value); }
    public bool EnableEntryAnimations { get => (bool)GetValue(EnableEntryAnimationsProperty); set => SetValue(EnableEntryAnimationsProperty, value); }
    public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
    public float FontSize { get => (float)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public Color FooterLabelsFontColor { get => (Color)GetValue(FooterLabelsFontColorProperty); set => SetValue(FooterLabelsFontColorProperty, value); }
    public float FooterLabelsMargin { get => (float)GetValue(FooterLabelsMarginProperty); set => SetValue(FooterLabelsMarginProperty, value); }
    public float FooterLabelsTextSize { get => (float)GetValue(FooterLabelsTextSizeProperty); set => SetValue(FooterLabelsTextSizeProperty, value); }
    public float HeaderValuesMargin { get => (float)GetValue(HeaderValuesMarginProperty); set => SetValue(HeaderValuesMarginProperty, value); }
    public bool IsLabelTextTruncationEnabled { get => (bool)GetValue(IsLabelTextTruncationEnabledProperty); set => SetValue(IsLabelTextTruncationEnabledProperty, value); }
    public float ItemSeparationMargin { get => (float)GetValue(ItemSeparationMarginProperty); set => SetValue(ItemSeparationMarginProperty, value); }
    public float PathsColorOpacity { get => (float)GetValue(PathsColorOpacityProperty); set => SetValue(PathsColorOpacityProperty, value); }
    public bool ReanimateOnPropertyChanged { get => (bool)GetValue(ReanimateOnPropertyChangedProperty); set => SetValue(ReanimateOnPropertyChangedProperty, value); }
}

public class BarChart : BaseChart
{
    public static readonly BindableProperty DisplayHeaderValuesProperty = BindableProperty.Create(nameof(DisplayHeaderValues), typeof(bool), typeof(BarChart), false);
    public static readonly BindableProperty DisplayValueLabelsOnTopProperty = BindableProperty.Create(nameof(DisplayValueLabelsOnTop), typeof(bool), typeof(BarChart), false);
    public static readonly BindableProperty ShowBackgroundBarsProperty = BindableProperty.Create(nameof(ShowBackgroundBars), typeof(bool), typeof(BarChart), false);

    public bool DisplayHeaderValues { get => (bool)GetValue(DisplayHeaderValuesProperty); set => SetValue(DisplayHeaderValuesProperty, value); }
    public bool DisplayValueLabelsOnTop { get => (bool)GetValue(DisplayValueLabelsOnTopProperty); set => SetValue(DisplayValueLabelsOnTopProperty, value); }
    public bool ShowBackgroundBars { get => (bool)GetValue(ShowBackgroundBarsProperty); set => SetValue(ShowBackgroundBarsProperty, value); }
}

/// <summary>Charts of several series: Entries carry a GroupId, GroupStyles colour each group, ColumnNames label the columns.</summary>
public abstract class MultiSeriesChart : BaseChart
{
    public static readonly BindableProperty ColumnNamesProperty = BindableProperty.Create(nameof(ColumnNames), typeof(IList<string>), typeof(MultiSeriesChart));
    public static readonly BindableProperty GroupStylesProperty = BindableProperty.Create(nameof(GroupStyles), typeof(IList<ChartGroupStyle>), typeof(MultiSeriesChart));

    public IList<string> ColumnNames { get => (IList<string>)GetValue(ColumnNamesProperty); set => SetValue(ColumnNamesProperty, value); }
    public IList<ChartGroupStyle> GroupStyles { get => (IList<ChartGroupStyle>)GetValue(GroupStylesProperty); set => SetValue(GroupStylesProperty, value); }
}

public class MultiBarChart : MultiSeriesChart
{
}

public class MultiLineChartView : MultiSeriesChart
{
    public static readonly BindableProperty ChartStyleProperty = BindableProperty.Create(nameof(ChartStyle), typeof(ChartEnums.LineChartStyle), typeof(MultiLineChartView), ChartEnums.LineChartStyle.Line);
    public static readonly BindableProperty CurveFactorProperty = BindableProperty.Create(nameof(CurveFactor), typeof(float), typeof(MultiLineChartView), 0f);
    public static readonly BindableProperty ExpandAndFillBackgroundCurvePathProperty = BindableProperty.Create(nameof(ExpandAndFillBackgroundCurvePath), typeof(bool), typeof(MultiLineChartView), false);
    public static readonly BindableProperty IsCurveBackgroundFilledProperty = BindableProperty.Create(nameof(IsCurveBackgroundFilled), typeof(bool), typeof(MultiLineChartView), false);
    public static readonly BindableProperty PointSizeProperty = BindableProperty.Create(nameof(PointSize), typeof(float), typeof(MultiLineChartView), 0f);
    public static readonly BindableProperty ShowPointsForCurveStyleProperty = BindableProperty.Create(nameof(ShowPointsForCurveStyle), typeof(bool), typeof(MultiLineChartView), false);
    public static readonly BindableProperty StrokeSizeProperty = BindableProperty.Create(nameof(StrokeSize), typeof(float), typeof(MultiLineChartView), 0f);

    public ChartEnums.LineChartStyle ChartStyle { get => (ChartEnums.LineChartStyle)GetValue(ChartStyleProperty); set => SetValue(ChartStyleProperty, value); }
    public float CurveFactor { get => (float)GetValue(CurveFactorProperty); set => SetValue(CurveFactorProperty, value); }
    public bool ExpandAndFillBackgroundCurvePath { get => (bool)GetValue(ExpandAndFillBackgroundCurvePathProperty); set => SetValue(ExpandAndFillBackgroundCurvePathProperty, value); }
    public bool IsCurveBackgroundFilled { get => (bool)GetValue(IsCurveBackgroundFilledProperty); set => SetValue(IsCurveBackgroundFilledProperty, value); }
    public float PointSize { get => (float)GetValue(PointSizeProperty); set => SetValue(PointSizeProperty, value); }
    public bool ShowPointsForCurveStyle { get => (bool)GetValue(ShowPointsForCurveStyleProperty); set => SetValue(ShowPointsForCurveStyleProperty, value); }
    public float StrokeSize { get => (float)GetValue(StrokeSizeProperty); set => SetValue(StrokeSizeProperty, value); }
}
