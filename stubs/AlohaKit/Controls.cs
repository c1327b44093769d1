// Stand-in for AlohaKit's LinearGauge, SegmentedControl (with SelectedIndexEventArgs) and NumericUpDown
// (AlohaKit.Controls). Plain views holding what XAML and code set; SegmentedControl and NumericUpDown raise their
// change events when the selection or value changes. Nothing is drawn on this machine.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace AlohaKit.Controls;

public class LinearGauge : View
{
    public static readonly BindableProperty RangeStartProperty = BindableProperty.Create(nameof(RangeStart), typeof(double), typeof(LinearGauge), 0.0);
    public static readonly BindableProperty RangeEndProperty = BindableProperty.Create(nameof(RangeEnd), typeof(double), typeof(LinearGauge), 100.0);
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(LinearGauge), 0.0);

    public double RangeStart { get => (double)GetValue(RangeStartProperty); set => SetValue(RangeStartProperty, value); }
    public double RangeEnd { get => (double)GetValue(RangeEndProperty); set => SetValue(RangeEndProperty, value); }
    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
}

public class SelectedIndexEventArgs : EventArgs
{
    public SelectedIndexEventArgs(int selectedIndex) => SelectedIndex = selectedIndex;

    public int SelectedIndex { get; }
}

public class SegmentedControl : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList<string>), typeof(SegmentedControl));
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedControl), 0,
        propertyChanged: (b, o, n) => ((SegmentedControl)b).SelectedIndexChanged?.Invoke(b, new SelectedIndexEventArgs((int)n)));
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SegmentedControl), 14.0);
    public static readonly BindableProperty ActiveFontSizeProperty = BindableProperty.Create(nameof(ActiveFontSize), typeof(double), typeof(SegmentedControl), 14.0);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SegmentedControl));
    public static readonly BindableProperty ActiveTextColorProperty = BindableProperty.Create(nameof(ActiveTextColor), typeof(Color), typeof(SegmentedControl));
    public static readonly BindableProperty ActiveBackgroundProperty = BindableProperty.Create(nameof(ActiveBackground), typeof(Brush), typeof(SegmentedControl));

    public IList<string> ItemsSource { get => (IList<string>)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public double ActiveFontSize { get => (double)GetValue(ActiveFontSizeProperty); set => SetValue(ActiveFontSizeProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public Color ActiveTextColor { get => (Color)GetValue(ActiveTextColorProperty); set => SetValue(ActiveTextColorProperty, value); }
    public Brush ActiveBackground { get => (Brush)GetValue(ActiveBackgroundProperty); set => SetValue(ActiveBackgroundProperty, value); }

    public event EventHandler<SelectedIndexEventArgs> SelectedIndexChanged;
}

public class NumericUpDown : View
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(NumericUpDown), 0.0,
        propertyChanged: (b, o, n) => ((NumericUpDown)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));
    public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(NumericUpDown), 100.0);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(NumericUpDown), 14.0);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(NumericUpDown));
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(NumericUpDown));
    public static readonly BindableProperty ColorMaximumProperty = BindableProperty.Create(nameof(ColorMaximum), typeof(Color), typeof(NumericUpDown));
    public static readonly BindableProperty ColorMinusProperty = BindableProperty.Create(nameof(ColorMinus), typeof(Color), typeof(NumericUpDown));

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    public Color ColorMaximum { get => (Color)GetValue(ColorMaximumProperty); set => SetValue(ColorMaximumProperty, value); }
    public Color ColorMinus { get => (Color)GetValue(ColorMinusProperty); set => SetValue(ColorMinusProperty, value); }

    public event EventHandler<ValueChangedEventArgs> ValueChanged;
}
