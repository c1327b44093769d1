/*
 * Draws a half-circle tuning dial spanning -50 to +50 cents and moves a needle over it to show how
 * far a detected pitch is from a note. The constructor sizes the dial from the display and adds
 * 101 tick lines, two dashed lines at ±10 cents and nine cent labels to column 1 of the grid. It
 * keeps the ticks for -10..+10 in lineBingo and the dashed lines in lineDash, so the constructor
 * must run before ResetNote. ResetNote rotates the needle and recolours those kept lines green or
 * grey depending on whether the pitch is within ±10 cents.
 */
using Microsoft.Maui.Controls.Shapes;

namespace myTuner.Controls;

public partial class TunerClockViewLandscape : ContentView
{
    /// <summary>
    /// Dial diameter in device-independent units; with a display 2400 px high at density 3 it is
    /// 2400 / 3 * 0.8 = 640.
    /// </summary>
    private double clockWidth;

    /// <summary>
    /// Holds the 21 ticks for -10..+10 cents, indexed by cents + 10, so ResetNote can highlight the
    /// in-tune zone.
    /// </summary>
    private Line[] lineBingo;

    private Line[] lineDash;
    public TunerClockViewLandscape()
    {
        clockWidth = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density * 0.8;
        // The dial is a half circle, so its height is clockWidth / 2; if that would exceed the
        // display Width (in units too), the width is capped at 0.7 of twice that width so the dial
        // still fits.
        if (clockWidth / 2d > DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density)
        {
            // With a display 300 units wide the width becomes 420, so the dial is 210 high.
            clockWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 2d * 0.7;
        }

        InitializeComponent();

        grid.ColumnDefinitions[1].Width = clockWidth;
        lineCents.HeightRequest = clockWidth / 2d;

        // Sized to match the ticks picked out by the range check in the loop below, from -10 to
        // +10 inclusive.
        lineBingo = new Line[21];
        lineDash = new Line[2];

        // Each cent is 1.8 degrees, so the 100 cents from -50 to +50 span 180 degrees.
        var angleper = 1.8; //1.8角度制弧度
        for (var i = -50; i <= 50; i++)
        {
            Line l1 = new Line();
            l1.X1 = 0; l1.Y1 = 0;
            l1.X2 = 0;
            // Every tenth cent gets a tick twice as long and twice as thick.
            if (i % 10 == 0)
            {
                l1.Y2 = 20;
                l1.StrokeThickness = 1;
            }
            else
            {
                l1.Y2 = 10;
                l1.StrokeThickness = 0.5;
            }

            if ((i >= -10) && (i <= 10))
            {
                lineBingo[i + 10] = l1;
                l1.Stroke = Brush.DarkGray;
            }
            else
            {
                l1.Stroke = Brush.Blue;
            }

            l1.HorizontalOptions = LayoutOptions.Start;
            l1.VerticalOptions = LayoutOptions.Start;
            grid.Children.Add(l1);
            Grid.SetRow(l1, 0); 
            Grid.SetColumn(l1, 1);

            var center = 0;
            // Places the tick's start on the rim. For i = 0 the angle is 90 degrees, giving x =
            // w/2 and y = 0 (top centre). For i = 50 the angle is 0, giving x = w and y = w/2
            // (right end). The 3.14 makes these positions approximate.
            var xc = center + (clockWidth / 2d) * Math.Cos(((90d - i * angleper)) * 3.14 / 180);   //90度减去始点角度度是因为零度定义不同
            xc = clockWidth / 2d + xc;
            var yc = 0 + (clockWidth / 2d) * Math.Sin(((90d - i * angleper)) * 3.14 / 180);
            yc = clockWidth / 2d - yc;

            // The position is applied as a translation animated over 250 ms. Rotating about the
            // top-left anchor by i * 1.8 degrees then tilts the tick so it points inward from the
            // rim.
            l1.TranslateTo(xc, yc, 250);
            l1.AnchorX = 0;
            l1.AnchorY = 0;
            l1.Rotation = i * angleper;
        }


        for (var i = 0; i < 2; i++)
        {
            lineDash[i] = new Line();
            lineDash[i].X1 = 0; lineDash[i].Y1 = 0;
            lineDash[i].X2 = 0; lineDash[i].Y2 = clockWidth / 2d;

            // Dashed lines as long as the radius, drawn at -10 and +10 cents, mark the edges of
            // the in-tune zone.
            lineDash[i].StrokeDashArray = new DoubleCollection(new double[] { 10, 10 });
            lineDash[i].StrokeThickness = 0.5;

            lineDash[i].HorizontalOptions = LayoutOptions.Start;
            lineDash[i].VerticalOptions = LayoutOptions.Start;

            lineDash[i].Stroke = Brush.DarkGray;
            grid.Children.Add(lineDash[i]);
            Grid.SetRow(lineDash[i], 0);
            Grid.SetColumn(lineDash[i], 1);

            var center = 0;
            double angle0;
            if (i == 0)
                angle0 = -10 * angleper;
            else
                angle0 = 10 * angleper;
            var xcd = center + (clockWidth / 2d) * Math.Cos(((90d - angle0)) * 3.14 / 180);
            xcd = clockWidth / 2d + xcd;
            var ycd = 0 + (clockWidth / 2d) * Math.Sin(((90d - angle0)) * 3.14 / 180);
            ycd = clockWidth / 2d - ycd;
 
            lineDash[i].TranslateTo(xcd, ycd, 250);
            lineDash[i].AnchorX = 0;
            lineDash[i].AnchorY = 0;
            lineDash[i].Rotation = angle0;
        }

        // Labels go only from -40 to +40 in steps of 10, so ±50 has no label.
        for (var i = -4; i <= 4; i++)
        {
            Label labelCents = new Label();
            if (i > 0)
                labelCents.Text = "+" + ((i) * 10).ToString();
            if (i == 0)
                labelCents.Text = "  0";
            if (i < 0)
                labelCents.Text = ((i) * 10).ToString();
            labelCents.FontSize = 12;
            labelCents.HorizontalOptions = LayoutOptions.Start;
            labelCents.VerticalOptions = LayoutOptions.Start;
            grid.Children.Add(labelCents);
            Grid.SetRow(labelCents, 0);
            Grid.SetColumn(labelCents, 1);

            var center = 0;
            // Radius is 25 units shorter than the rim, which puts the labels inside the ticks.
            var R = clockWidth / 2d - 25;
            double angle0 = ((i) * 10) * angleper;
            var xcd = center + R * Math.Cos(((90d - angle0)) * 3.14 / 180);
            xcd = clockWidth / 2d + xcd;
            var ycd = 0 + R * Math.Sin(((90d - angle0)) * 3.14 / 180);
            ycd = clockWidth / 2d - ycd;

            // For i = -4 the text is "-40" at -72 degrees. The -10 and -2 offsets move the text's
            // top-left corner so the label sits roughly over its point.
            labelCents.TranslateTo(xcd - 10, ycd - 2, 250);
            labelCents.AnchorX = 0.5; //文字横向定位
            labelCents.AnchorY = 0;
        }
        

    }

    public void ResetNote(double getfreq, string note, double notefreq, int cents, string dnote, string unote)
    {
        // Uses the same 1.8 degrees per cent as the ticks, so cents = 50 turns the needle 90
        // degrees to the right end.
        lineCents.Rotation = cents * 1.8;
        labDNote.Text = dnote;
        labUNote.Text = unote;

        var xx = notefreq.ToString();
        // Shortens the frequency text to six characters, so 440.123456 is shown as 440.12.
        if (xx.Length > 6) xx = xx.Substring(0, 6);
        labNote.Text = note + "|" + xx + "Hz";

        var xx2 = getfreq.ToString();
        if (xx2.Length > 6) xx2 = xx2.Substring(0, 6);
        // A zero offset is shown as "+0Cents".
        if (cents >= 0)
            labCents.Text = "+" + cents.ToString() + "Cents\n" + xx2 + "Hz";
        else
            labCents.Text = cents.ToString() + "Cents\n" + xx2 + "Hz";

        // ±10 cents is the range marked by the dashed lines and by lineBingo.
        if ((cents >= -10) && (cents <= 10))
        {
            foreach (var line in lineBingo)
            {
                line.Stroke = Brush.DarkGreen;
                line.StrokeThickness = 1;
            }

            lineCents.BackgroundColor = Colors.DarkGreen;

            foreach (var line in lineDash)
            {
                line.Stroke = Brush.GreenYellow;
            }

            labNote.TextColor = Colors.DarkGreen;
            labCents.TextColor = Colors.DarkGreen;
        }
        else
        {
            // Restores the grey ticks and blue needle. Each property is assigned only when it
            // differs from the target value.
            foreach (var line in lineBingo)
            {
                if (line.Stroke != Brush.DarkGray) line.Stroke = Brush.DarkGray;
                if (line.StrokeThickness != 0.5) line.StrokeThickness = 0.5;
            }

            if (lineCents.BackgroundColor != Colors.Blue) lineCents.BackgroundColor = Colors.Blue;

            foreach (var line in lineDash)
            {
                if (line.Stroke != Brush.DarkGray) line.Stroke = Brush.DarkGray;
            }

            if (labCents.TextColor != Colors.ForestGreen) labCents.TextColor = Colors.ForestGreen;
            if (labNote.TextColor != Colors.ForestGreen) labNote.TextColor = Colors.ForestGreen;
        }
        

    }
}
