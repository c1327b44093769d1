/*
 * Draws a score header onto a MAUI canvas from a ScoreHeadInfo: the title centred across the top,
 * then one row with the key as "1=" plus a note name, stacked time signatures, a tempo mark and
 * the creator aligned right. Draw changes canvas font, colour and stroke settings step by step,
 * and each item uses whatever was set just before it, so reordering steps changes how items look.
 * GetKeyFromFifths supplies the key text that Draw places first in the row.
 */
namespace cymeNo.Drawables;

using Microsoft.Maui.Graphics;
using cymeNo.Models;
using cymeNo.ViewModels;
using MusicXmlSchema;

public class JPHeadDrawable : IDrawable
{
    public Color color;
    public Font font;
    public float fontsize;
    public ScoreHeadInfo headinfo;

    public JPHeadDrawable(ScoreHeadInfo headinfo, Color color, Font font, float fontsize)
    {
        this.headinfo = headinfo;
        this.color = color;
        this.font = font;
        this.fontsize = fontsize;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        string scoreTitle = headinfo.scoreTitle;
        int scoreKeyFifths = headinfo.scoreKeyFifths; //key FIFTH CIRCLE
        string scoreTempo = "=" + headinfo.scoreTempo.ToString();
        // Vertical gap between the title band and the second row; that row's top is fontsize +
        // PER_FONT_SIZE, e.g. 35 when fontsize is 20.
        float PER_FONT_SIZE = 15;

        canvas.FontColor = this.color;
        canvas.FontSize = this.fontsize;
        canvas.Font = this.font;


        //Draw music title
        canvas.DrawString(scoreTitle, 0, 0, dirtyRect.Width,
            fontsize * 2, HorizontalAlignment.Center, VerticalAlignment.Top);

        //--左边的1=C
        //Key
        canvas.FontSize = (fontsize);

        string key = GetKeyFromFifths(scoreKeyFifths);
        // The key is measured at the base size so the time signatures can start 5 units past its
        // right end.
        SizeF size = canvas.GetStringSize(key, font, fontsize);
        canvas.DrawString(key, 0, fontsize + PER_FONT_SIZE, 50, fontsize * 2, HorizontalAlignment.Left, VerticalAlignment.Top);

        //Time
        float beatStartPos = size.Width + 5;
        // scoreBeatType is read with the same index i, so it must hold at least as many entries as
        // scoreBeats.
        for (int i = 0; i < headinfo.scoreBeats.Count; i++)
        {
            string beats = headinfo.scoreBeats[i].ToString();
            string beattype = headinfo.scoreBeatType[i].ToString();

            canvas.StrokeSize = 1;
            canvas.FontSize = (fontsize - 4);
            canvas.StrokeColor = color;

            // p is the fraction line, 60% of fontsize below the row top; with fontsize 20 it is 35
            // + 12 = 47, so the numerator box spans 31 to 47 and the denominator 47 to 63.
            float p = fontsize + PER_FONT_SIZE + (fontsize * 60) / 100f;
            canvas.DrawLine(beatStartPos, p, beatStartPos + fontsize - 4, p);

            float w = fontsize - 4;
            float h = fontsize - 4;
            canvas.DrawString(beats, beatStartPos, p - (fontsize - 4), w, h, HorizontalAlignment.Center, VerticalAlignment.Center);
            canvas.DrawString(beattype, beatStartPos, p, w, h, HorizontalAlignment.Center, VerticalAlignment.Center);
            beatStartPos = beatStartPos + fontsize - 4;
        }

        //=100
        //Tempo
        canvas.SaveState();
        // Save and restore wrap the translate and rotate so only the tilted filled ellipse is
        // affected, and the stem and tempo text use untransformed coordinates.
        canvas.Translate(beatStartPos + 14, fontsize + PER_FONT_SIZE + fontsize);
        canvas.Rotate(-20);
        canvas.FillColor = this.color;
        canvas.FillEllipse(0, 0, 9, 6);
        canvas.RestoreState();
        canvas.StrokeColor = this.color;
        canvas.StrokeSize = 1;
        // Vertical stem from the ellipse's y up to the row top at x offset 23, just left of the
        // tempo text at 25.
        canvas.DrawLine(beatStartPos + 23, fontsize + PER_FONT_SIZE + fontsize, beatStartPos + 23, fontsize + PER_FONT_SIZE);
        canvas.FontSize = (fontsize);
        canvas.StrokeColor = this.color;
        canvas.DrawString(scoreTempo, beatStartPos + 25, fontsize + PER_FONT_SIZE, 100, fontsize * 2,
            HorizontalAlignment.Left, VerticalAlignment.Top);

        //Fname
        canvas.FontSize = fontsize;
        string fname = headinfo.scoreCreator;
        canvas.DrawString(fname, dirtyRect.Width - 200, fontsize + PER_FONT_SIZE, 200, fontsize * 2,
            HorizontalAlignment.Right, VerticalAlignment.Top);
    }

    /// <summary>
    /// Maps the circle-of-fifths count to a key name, with flats marked by a leading b and sharps
    /// by a leading #; e.g. 2 gives "1=D" and -3 gives "1=bE".
    /// </summary>
    public string GetKeyFromFifths(int fifths)
    {
        string key = "";
        switch (fifths)
        {
            case -7:
                key = "bC";
                break;
            case -6:
                key = "bG";
                break;
            case -5:
                key = "bD";
                break;
            case -4:
                key = "bA";
                break;
            case -3:
                key = "bE";
                break;
            case -2:
                key = "bB";
                break;
            case -1:
                key = "F";
                break;
            case 0:
                key = "C";
                break;
            case 1:
                key = "G";
                break;
            case 2:
                key = "D";
                break;
            case 3:
                key = "A";
                break;
            case 4:
                key = "E";
                break;
            case 5:
                key = "B";
                break;
            case 6:
                key = "#F";
                break;
            case 7:
                key = "#C";
                break;
        }

        // Values outside -7 to 7 match no case, so key stays empty and only "1=" is returned.
        return "1=" + key;
    }
}
