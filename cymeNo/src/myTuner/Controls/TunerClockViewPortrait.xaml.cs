/*
 * Draws a half-circle cents gauge for portrait screens and updates it with each pitch reading. The
 * constructor sizes the dial from the screen width. It then places 101 ticks, two dashed guides
 * and nine scale labels in the grid's second column, each positioned on an arc with the same angle
 * formula. ResetNote rotates the needle, writes the note and frequency text, and recolours the
 * elements, using the lineBingo and lineDash arrays the constructor fills.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls.Shapes;

namespace myTuner.Controls;

public partial class TunerClockViewPortrait : ContentView
{
    double clockWidth;
    Line[] lineBingo;
    Line[] lineDash;
	public TunerClockViewPortrait()
	{
        // Dial diameter: pixel width divided by density gives device-independent units, less 70.
        // The column width and every radius below derive from it.
        clockWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 70;
		InitializeComponent();
        grid.ColumnDefinitions[1].Width = clockWidth;
        // The needle is one radius long.
        lineCents.HeightRequest = clockWidth / 2;
		
        // lineBingo keeps the 21 ticks from -10 to +10 cents that change colour when in tune, and
        // lineDash keeps the two dashed guides.
        lineBingo = new Line[21];
        lineDash = new Line[2];

        // Degrees per cent: 1.8 × 50 = 90, so -50..+50 cents spans a half circle from the left
        // edge over the top to the right edge.
        double angleper = 1.8;
        for (int i = -50; i <= 50; i++)
        {
            Line line = new Line();
            line.Opacity = 0.6;
            line.X1 = 0;
            line.Y1 = 0;
            line.X2 = 0;
            // Every tenth cent gets a longer, thicker tick. In C#, -10 % 10 is also 0, so negative
            // multiples qualify.
            if (i % 10 == 0)
            {
                line.Y2 = 20;
                line.StrokeThickness = 1.5;
            }
            else
            {
                line.Y2 = 10;
                line.StrokeThickness = 1;
            }

            if (i >= -10 && i <= 10)
            {
                // The +10 offset maps i = -10..10 to indices 0..20.
                lineBingo[i + 10] = line;
                line.Stroke = Brush.DarkGray;
            }
            else
            {
                line.Stroke = Brush.Blue;
            }

            line.HorizontalOptions = LayoutOptions.Start;
            line.VerticalOptions = LayoutOptions.Start;

            grid.Children.Add(line);
            Grid.SetRow(line, 0);
            Grid.SetColumn(line, 1);

            // Puts the tick's start on the arc. For i = -50: angle0 = -90, angle = 180, x = w/2 -
            // R = 0, y = w/2, which is the left end. For i = 0: angle = 90, x = w/2, y = 0, which
            // is top centre.
            double x0 = 0;
            double y0 = 0;
            double R = clockWidth / 2;
            double angle0 = i * angleper;
            double angle = 90 - angle0; //逆时针角度
            double x = x0 + R * Math.Cos(angle * 3.14 / 180);
            x = clockWidth / 2 + x;
            double y = y0 + R * Math.Sin(angle * 3.14 / 180);
            y = clockWidth / 2 - y;
            // TranslateTo animates over 250 ms, so ticks slide from the cell's top-left corner
            // into place. The (0,0) anchor makes Rotation turn each tick about its arc point, so
            // it points toward the dial centre.
            line.TranslateTo(x, y, 250);
            line.AnchorX = 0;
            line.AnchorY = 0;
            line.Rotation = angle0;
        }

        for (int i = 0; i < 2; i++)
        {
            lineDash[i] = new Line();
            lineDash[i].X1 = 0;
            lineDash[i].Y1 = 0;
            lineDash[i].X2 = 0;
            lineDash[i].Y2 = clockWidth/2;
            lineDash[i].StrokeDashArray = new DoubleCollection { 10, 10 };
            lineDash[i].StrokeThickness = 1;
            lineDash[i].HorizontalOptions = LayoutOptions.Start;
            lineDash[i].VerticalOptions = LayoutOptions.Start;
            lineDash[i].Stroke = Brush.DarkGray;
            grid.Children.Add(lineDash[i]);
            Grid.SetRow(lineDash[i], 0);
            Grid.SetColumn(lineDash[i], 1);

            double x0 = 0;
            double y0 = 0;
            double R = clockWidth / 2;
            double angle0;
            // The guides sit at -10 and +10 cents, marking the edges of the in-tune band. Their
            // length R reaches the centre.
            if (i == 0) angle0 = -10 * angleper;
            else angle0 = 10 * angleper;

            double angle = 90 - angle0; //逆时针角度
            double x = x0 + R * Math.Cos(angle * 3.14 / 180);
            x = clockWidth / 2 + x;
            double y = y0 + R * Math.Sin(angle * 3.14 / 180);
            y = clockWidth / 2 - y;
            lineDash[i].TranslateTo(x, y, 250);
            lineDash[i].AnchorX = 0;
            lineDash[i].AnchorY = 0;
            lineDash[i].Rotation = angle0;
        }

        // Labels every ten cents from -40 to +40; the ±50 ends get none.
        for (int i = -4; i <= 4; i++)
        {
            Label label = new Label();
            if (i > 0)
            {
                label.Text = "+" + (i * 10).ToString();
            }
            if (i == 0)
            {
                label.Text = "  0";
            }
            if (i < 0)
            {
                label.Text = (i*10).ToString();
            }
            label.FontSize = 12;

            label.HorizontalOptions = LayoutOptions.Start;
            label.VerticalOptions = LayoutOptions.Start;

            grid.Children.Add(label);
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 1);

            double x0 = 0;
            double y0 = 0;
            // The radius is 25 smaller, which places the labels inside the tick ring. The -10/-2
            // shift moves each label's top-left so the text sits near the computed point.
            double R = clockWidth / 2 - 25;
            double angle0 = i * 10 * angleper;
            double angle = 90 - angle0; //逆时针角度
            double x = x0 + R * Math.Cos(angle * 3.14 / 180);
            x = clockWidth / 2 + x;
            double y = y0 + R * Math.Sin(angle * 3.14 / 180);
            y = clockWidth / 2 - y;
            label.TranslateTo(x-10, y-2, 250);
            label.AnchorX = 0.5;
            label.AnchorY = 0;
        }
    }

    public void ResetNote(double getfreq,string note, double notefreq, int cents, string dnote,string unote)
    {
        // Uses the same 1.8 degrees per cent as the ticks, so cents = 25 turns the needle 45°
        // clockwise from vertical.
        lineCents.Rotation = cents * 1.8;

        labDNote.Text = dnote;
        labUNote.Text = unote;

        // Frequency text is cut to six characters, so 440.12345 becomes 440.12, while a shorter
        // value like 440 is shown unchanged.
        string str = notefreq.ToString();
        if (str.Length > 6)
        {
            str = str.Substring(0, 6);
        }
        labNote.Text = note + "|" + str + "Hz";

        string str2 = getfreq.ToString();
        if(str2.Length > 6)
        {
            str2 = str2.Substring(0, 6);
        }
        // Non-negative cents get an explicit plus sign, because negative values already carry a
        // minus.
        if(cents >= 0)
        {
            labCents.Text = "+"+ cents.ToString() + "Cents\n" + str2 + "Hz";
        }
        else
        {
            labCents.Text = cents.ToString() + "Cents\n" + str2 + "Hz";
        }


        // Within ten cents the in-tune elements turn green; outside it they go back to their plain
        // colours (the ticks and dashed guides to gray).
        if (cents >= -10 && cents <= 10)
        {
            // In-tune ticks are also thickened to 1.5.
            foreach (Line li in lineBingo)
            {
                li.Stroke = Brush.DarkGreen;
                li.StrokeThickness = 1.5;
            }
            lineCents.BackgroundColor = Colors.DarkGreen;

            foreach (Line li in lineDash)
            {
                li.Stroke = Brush.DarkGreen;
            }

            labNote.TextColor = Colors.DarkGreen;
            labCents.TextColor = Colors.DarkGreen;
        }
        else
        {
            foreach (Line li in lineBingo)
            {
                if (li.Stroke != Brush.DarkGray)
                {
                    li.Stroke = Brush.DarkGray;
                }
                if (li.StrokeThickness != 1)
                {
                    li.StrokeThickness = 1;
                }
            }
            if (lineCents.BackgroundColor != Colors.Blue)
            {
                lineCents.BackgroundColor = Colors.Blue;
            }

            foreach (Line li in lineDash)
            {
                if (li.Stroke != Brush.DarkGray)
                {
                    li.Stroke = Brush.DarkGray;
                }
            }

            // Out-of-tune text stays green, using ForestGreen instead of the in-tune DarkGreen.
            if (labCents.TextColor != Colors.ForestGreen)
            {
                labCents.TextColor = Colors.ForestGreen;
            }
            if (labNote.TextColor != Colors.ForestGreen)
            {
                labNote.TextColor = Colors.ForestGreen;
            }
        }
    }
}
