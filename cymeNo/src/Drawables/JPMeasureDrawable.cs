/*
 * Draws the bar decoration of one measure onto a MAUI canvas: a thin bar line at the right edge,
 * any styled double bar lines with repeat dots, ending brackets above the lines, and the measure's
 * time signature. Draw walks measure.Barline before the time signature because a styled bar line
 * on the left moves SPACE, the x where the signature starts, so the signature clears it. All
 * vertical positions derive from START_Y, which centres the line span in the rect.
 */
namespace cymeNo.Drawables;

using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using cymeNo.Models;
using cymeNo.ViewModels;
using MusicXmlSchema;
using System;

/// <summary>
/// 仅绘制乐谱的
///     起振线 ScorePartwisePartMeasure.Left跳线 ending序号 ScorePartwisePartMeasure.Right跳线 ScorePartwisePartMeasure.Repeat 'double' ending结束线 周期斜线
///     节拍 在measure中有定义
///     ScorePartwisePartMeasure.Barline
///     measure.Attributes[0].Time.Count!=0
///     </summary>
internal class JPMeasureDrawable : IDrawable
{
    public ScorePartwisePartMeasure measure;
    public Color color;
    public Font font;
    public float fontsize;

    /// <summary>
    /// Height of every vertical bar line; START_Y, the ending hooks and the repeat dot positions
    /// all derive from it.
    /// </summary>
    private float lineHeight = 30;

    public JPMeasureDrawable(ScorePartwisePartMeasure m,
        Color c, Font f, float fs)
    {
        this.measure = m;
        this.color = c;
        this.font = f;
        this.fontsize = fs;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {

        //右端竖线
        float SPACE = 0;
        // START_Y is the top of the bar lines, centring a lineHeight-tall (30) span vertically;
        // e.g. a 60-high rect gives 15, so lines run from 15 to 45.
        float START_Y = (dirtyRect.Height - lineHeight) / 2;
        float BAR_WIDTH = 0;

        canvas.StrokeColor = color;
        canvas.StrokeSize = 1;
        // The 0.5 offset keeps the 1-wide stroke inside the rect instead of half clipped at its
        // right edge.
        canvas.DrawLine(dirtyRect.Width - 0.5f, START_Y, dirtyRect.Width - 0.5f, START_Y + lineHeight);

        // Default start of the time signature when no left bar line moves it.
        SPACE = 1.5f;
        canvas.StrokeColor = color;
        foreach (Barline bl in measure.Barline)
        {
            BAR_WIDTH = 0;
            //小节双线
            if (bl.BarStyle != null)
            {
                // Save and restore undo the right-edge translation after each bar line, so later
                // bar lines, endings and the time signature use the rect's own coordinates.
                canvas.SaveState();
                switch (bl.BarStyle.Value)
                {
                    case BarStyle.HeavyLight:
                        //右端竖线
                        BAR_WIDTH = 6;

                        // BAR_WIDTH is the block's width; translating by Width - BAR_WIDTH puts a
                        // right bar line flush with the right edge, while a left one stays at x 0
                        // and moves SPACE to 12 (integer 24 / 2).
                        if (bl.Location == BarlineLocation.Right)
                        {
                            canvas.Translate(dirtyRect.Width - BAR_WIDTH, 0);
                        }
                        else
                        {
                            SPACE = 24 / 2;
                        }

                        canvas.StrokeColor = color;
                        canvas.StrokeSize = 3;
                        // Thick 3-wide line, then a thin line, with two dots to their right at a
                        // quarter and three quarters of the line height when the bar line repeats.
                        canvas.DrawLine(1.5f, START_Y, 1.5f, START_Y + lineHeight);

                        canvas.StrokeSize = 1;
                        canvas.DrawLine(5.5f, START_Y, 5.5f, START_Y + lineHeight);

                        if (bl.Repeat != null)
                        {
                            canvas.FillColor = color;
                            canvas.FillCircle(10, START_Y + lineHeight / 4, 1.5f);
                            canvas.FillCircle(10, START_Y + lineHeight * 3 / 4, 1.5f);
                        }
                        break;
                    case BarStyle.LightHeavy:
                        BAR_WIDTH = 10;
                        //右端竖线
                        if (bl.Location == BarlineLocation.Right)
                        {
                            canvas.Translate(dirtyRect.Width - BAR_WIDTH, 0);
                        }
                        else
                        {
                            SPACE = 24 / 2;
                        }

                        canvas.StrokeColor = color;
                        canvas.StrokeSize = 1;
                        // Mirror of HeavyLight: thin line, then thick, with the repeat dots on the
                        // left at x 1.
                        canvas.DrawLine(4.5f, START_Y, 4.5f, START_Y + lineHeight);

                        canvas.StrokeSize = 3;
                        canvas.DrawLine(8.5f, START_Y, 8.5f, START_Y + lineHeight);

                        if (bl.Repeat != null)
                        {
                            canvas.FillColor = color;
                            canvas.FillCircle(1, START_Y + lineHeight / 4, 1.5f);
                            canvas.FillCircle(1, START_Y + lineHeight * 3 / 4, 1.5f);
                        }
                        break;
                    case BarStyle.LightLight:
                        BAR_WIDTH = 4;
                        //右端竖线
                        if (bl.Location == BarlineLocation.Right)
                        {
                            canvas.Translate(dirtyRect.Width - BAR_WIDTH, 0);
                        }
                        else
                        {
                            SPACE = 12 / 2;
                        }

                        canvas.StrokeColor = color;
                        canvas.StrokeSize = 1;
                        canvas.DrawLine(0.5f, START_Y, 0.5f, START_Y + lineHeight);

                        canvas.StrokeSize = 1;
                        canvas.DrawLine(3.5f, START_Y, 3.5f, START_Y + lineHeight);
                        break;
                }

                canvas.RestoreState();
            }

            //结束起止跳线
            if (bl.Ending != null)
            {
                // The bracket sits at a quarter of the gap above the lines and its hooks stop 3
                // above them; with height 60, START_Y 15 gives y1 3.75 and y2 12.
                float y1 = (dirtyRect.Height - lineHeight) / 2 / 4;
                float y2 = START_Y - 3;
                string number = bl.Ending.Number;
                // Start draws the top line with a left hook and the ending number, Stop the top
                // line with a right hook, and Discontinue the top line alone.
                if (bl.Ending.Type == StartStopDiscontinue.Start)
                {
                    //上边
                    canvas.StrokeSize = 1;
                    canvas.StrokeColor = color;
                    canvas.DrawLine(2, y1, dirtyRect.Width - 2, y1);
                    //起始横线
                    canvas.DrawLine(2, y1, 2, y2);
                    //绘制文字
                    canvas.Font = font;
                    canvas.FontColor = color;
                    canvas.FontSize = 10;
                    // The number is centred in a 15-unit box at the bracket's left end, at a fixed
                    // font size of 10.
                    canvas.DrawString(number, 0, y1, 15, 15, HorizontalAlignment.Center, VerticalAlignment.Center);
                }
                else if (bl.Ending.Type == StartStopDiscontinue.Stop)
                {
                    //上边
                    canvas.StrokeSize = 1;
                    canvas.StrokeColor = color;
                    canvas.DrawLine(2, y1, dirtyRect.Width - 2, y1);

                    //结束横线
                    canvas.DrawLine(dirtyRect.Width - 2, y1, dirtyRect.Width - 2, y2);
                }
                else if (bl.Ending.Type == StartStopDiscontinue.Discontinue)
                {
                    //上边，不连结束横线
                    canvas.StrokeSize = 1;
                    canvas.StrokeColor = color;
                    canvas.DrawLine(2, y1, dirtyRect.Width - 2, y1);
                }
            }
        }

        //绘制节拍
        if (measure.Attributes.Count > 0 && measure.Attributes[0].Time.Count > 0)
        {
            //Beat
            string beat = measure.Attributes[0].Time[0].Beats[0].ToString();
            // Only the first Time entry and its first Beats and BeatType values are drawn, so both
            // of those lists must be non-empty.
            string beatType = measure.Attributes[0].Time[0].BeatType[0].ToString();

            canvas.StrokeSize = 0.5f;
            canvas.StrokeColor = color;

            // Numerator above and denominator below a fraction line at the vertical centre, each
            // in a square box of side fontsize - 4 starting at SPACE.
            float y = dirtyRect.Height / 2;
            canvas.DrawLine(SPACE, y, SPACE + fontsize - 4, y);
            canvas.FontSize = (fontsize - 4);
            canvas.FontColor = color;
            float w = fontsize - 4;
            float h = fontsize - 4;
            canvas.DrawString(beat, SPACE, y - (fontsize - 4), w, h, HorizontalAlignment.Center, VerticalAlignment.Center);
            canvas.DrawString(beatType, SPACE, y, w, h, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }
}
