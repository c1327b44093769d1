/*
 * Draws one MusicXML note as a single cell of digit notation on a MAUI canvas: a rest becomes "0",
 * and a pitched note becomes a digit from 1 to 7 after shifting its pitch relative to the key.
 * Draw works through the cell in a fixed order: rest or note glyphs and duration dashes,
 * accidental, dots, duration underlines, beam segments, octave dots, then slurs. Three locals
 * carry state between these stages. X is the digit's centre, Y is the top edge, and D is the
 * lowest mark drawn so far, so the stages can't be reordered freely. GetJPCKeyNote and
 * GetJPCKeyStep turn the pitch into the key-relative step, octave and accidental that Draw
 * renders.
 */
using System;
using cymeNo.Helper;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MusicXmlSchema;

namespace cymeNo.Drawables;

/// <summary>
/// IDrawable implementation whose five fields are set only by the constructor, so one instance
/// always renders the same note, colour, font, size and key.
/// </summary>
class JPNoteDrawable : IDrawable
{
    private Note note;
    private Color color;
    private Microsoft.Maui.Graphics.Font font;
    private float fontsize;
    /// <summary>
    /// Compared in GetJPCKeyNote against names such as "C", "D", "#F" or "bB"; any other string
    /// leaves the pitch unshifted.
    /// </summary>
    private string key;

    public JPNoteDrawable(Note n,Color c, Microsoft.Maui.Graphics.Font f, float fs,string k)
    {
        note = n;
        color = c;
        font = f;
        fontsize = fs;
        key = k;
    }

    /// <summary>
    /// The cell is split into equal slots by duration: 6 for dotted whole, 4 for whole, 3 for
    /// dotted half, 2 for half, and otherwise 1. The digit sits in the first slot, and X ends at
    /// that slot's centre.
    /// </summary>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        //移动量        
        float X = dirtyRect.Width / 2;
        // Y and D start as the top and bottom of a font-sized band centred vertically; for
        // example, height 40 and fontsize 20 give Y = 10 and D = 30.
        float Y = dirtyRect.Height / 2 - fontsize / 2;
        // D is pushed down by the underlines below, so low-octave dots land beneath them.
        float D = dirtyRect.Height / 2 + fontsize / 2;

        //绘制休止符
        if (note.Rest is not null)
        {
            canvas.FontColor = color;
            canvas.FontSize = fontsize;
            canvas.Font = font;
            string sRest = "0";
            if (note.Type is not null)
            {
                if (note.Type.Value == NoteTypeValue.Whole)
                {
                    // Any number of dots, not just one, switches the whole rest to the six-slot
                    // layout.
                    if (note.Dot is not null && note.Dot.Count > 0)//附点全音符
                    {
                        //6/8 拍
                        float a = dirtyRect.Width / 6;
                        float x = 0;
                        for (int i = 0; i < 6; i++) 
                        {
                            canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                            x = x + a;
                        }                      
                        X = a / 2;
                    }
                    else //全音符 休止符
                    {
                        // A plain whole rest draws four zeros in quarter-width slots, so X is
                        // width/8.
                        float a = dirtyRect.Width / 4;
                        float x = 0;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        x = x + a;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        x = x + a;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        x = x + a;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        X = a / 2;
                    }
                }
                else if (note.Type.Value == NoteTypeValue.Half)
                {
                    if (note.Dot is not null && note.Dot.Count > 0) //附点二分
                    {
                        //3/8拍
                        float a = dirtyRect.Width / 3;
                        float x = 0;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        x = x + a;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        x = x + a;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        X = a / 2;
                    }
                    else
                    {
                        float a = dirtyRect.Width / 2;
                        float x = 0;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        x = x + a;
                        canvas.DrawString(sRest, x, 0, a, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        X = a / 2;
                    }
                }
                else
                {
                    // Quarter and shorter rests fill the whole cell with one centred zero.
                    canvas.DrawString(sRest, 0, 0, dirtyRect.Width, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    X = dirtyRect.Width / 2;
                }
            }
            else
            {
                // A rest with no type is drawn only when its measure value is specified and is yes.
                if (note.Rest.MeasureSpecified && note.Rest.Measure == YesNo.Yes)
                {
                    // A typeless rest without measure="yes" draws nothing here, but its underline
                    // and beam stages still run.
                    canvas.DrawString(sRest, 0, 0, dirtyRect.Width, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    X = dirtyRect.Width / 2;
                }
            }
        }


        // Stays null for rests, which skips the octave-dot stage later.
        NoteInfo NI = null;
        //绘制正常的音符
        if (note.Pitch is not null)
        {
            canvas.FontColor = color;
            canvas.FontSize = fontsize;
            canvas.Font = font;
            // For any key other than "C", the pitch is shifted so the key's tonic is spelled as C
            // before being turned into a digit.
            NI = GetJPCKeyNote(note, key);
            string sNote = GetJPCKeyStep(NI.Step);
            // Holds "b", "#" or an empty string, and is drawn only when not empty.
            string sNote升降 = NI.Alter; //音符升降调

            // w keeps the first slot's width after the branches so the accidental can be placed
            // relative to the digit.
            float w;
            float x;
            //全音符（没有type的音符按一拍绘制）
            if (note.Type is not null && note.Type.Value == NoteTypeValue.Whole)
            {
                if (note.Dot is not null && note.Dot.Count > 0)
                {
                    //6/8拍
                    w = dirtyRect.Width / 6;
                    x = 0;
                    //绘制字符
                    canvas.DrawString(sNote, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    x = x + w;
                    // Five dashes after the digit fill the remaining slots of the six-slot dotted
                    // whole note.
                    for (int i = 0; i < 5; i++)
                    {
                        canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                        x = x + w;
                    }
                }
                else
                {
                    w = dirtyRect.Width / 4;
                    x = 0;
                    canvas.DrawString(sNote, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    x = x + w;
                    canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    x = x + w;
                    canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    x = x + w;
                    canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                }
                // X is the centre of the first slot, where the digit was drawn; later octave dots
                // and slurs anchor to it.
                X = w / 2;
            }
            else if (note.Type is not null && note.Type.Value == NoteTypeValue.Half)
            {
                if (note.Dot is not null && note.Dot.Count > 0)
                {
                    //3/8拍
                    w = dirtyRect.Width / 3;
                    x = 0;
                    //绘制字符
                    canvas.DrawString(sNote, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    x = x + w;
                    canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    x = x + w;
                    canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                }
                else
                {
                    w = dirtyRect.Width / 2;
                    x = 0;
                    canvas.DrawString(sNote, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                    x = x + w;
                    canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                }
                X = w / 2;
            }
            else
            {
                // Quarter and shorter notes, and notes without a type, take the full width as one
                // slot.
                w = dirtyRect.Width;
                x = 0;
                canvas.DrawString(sNote, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
                X = dirtyRect.Width / 2;
            }
            //绘制变音升降
            if (sNote升降 != "")
            {
                // The accidental is drawn at two thirds of the main size; for example, fontsize 18
                // gives 12.
                float fontofAlter = ((float)(fontsize * 2.0)) / 3;
                canvas.FontSize = fontofAlter;
                // Placed just left of the digit with its bottom aligned to the digit's bottom.
                // With w 30, fontsize 18 and size 12, x = 15 - 9 - 6 = 0 and y = height/2 + 9 -
                // 12.
                canvas.DrawString(sNote升降, w / 2 - fontsize / 2 - fontofAlter / 2, dirtyRect.Height / 2 + fontsize / 2 - fontofAlter, fontofAlter, fontofAlter, HorizontalAlignment.Center, VerticalAlignment.Center, TextFlow.OverflowBounds, 0);
            }
        }

        //附点
        if (note.Type is not null)
        {
            // Whole and half notes show their dot as extra slots, so only the other types get
            // drawn dots.
            if (note.Type.Value != NoteTypeValue.Whole && note.Type.Value != NoteTypeValue.Half)
            {
                // The first dot sits half a font size right of the cell centre, and each further
                // dot sits 4 units further right.
                float x = (dirtyRect.Width / 2)+ fontsize / 2;
                for (int i = 0; i < note.Dot.Count; i++)
                {
                    canvas.FillColor = color;
                    canvas.FillCircle(x, dirtyRect.Height / 2, 1.5f);
                    x = x + 4;
                }
            }
        }

        // Measured text size sets the underline and beam widths and their vertical start. For
        // pitched notes it is measured on the step letter, not the drawn digit.
        SizeF size;
        if (note.Rest is not null)
        {
            size = canvas.GetStringSize("0", font, fontsize);
        }
        else if (note.Pitch is not null)
        {
            size = canvas.GetStringSize(note.Pitch.Step.ToString(), font, fontsize);
        }
        else
        {
            size = canvas.GetStringSize("0", font, fontsize);
        }
        if (note.Type is not null)
        {
            // Underlines start 3 units below the text and are spaced 3 apart; with height 40 and
            // text height 20 they fall at 33, 36 and 39.
            float y1 = dirtyRect.Height / 2 + size.Height / 2 + 3;
            float y2 = y1 + 3;
            float y3 = y2 + 3;
            float rx1 = dirtyRect.Width / 2 - size.Width / 2;
            float rx2 = dirtyRect.Width / 2 + size.Width / 2;
            canvas.StrokeSize = 1;
            canvas.StrokeColor = color;
            // Eighth, 16th and 32nd notes get one, two and three underlines, and D follows the
            // lowest one. Other types draw none and leave D unchanged.
            switch (note.Type.Value)
            {
                case NoteTypeValue.Eighth://八分音符
                    canvas.DrawLine(rx1, y1, rx2, y1);
                    D = y1;
                    break;
                case NoteTypeValue.Item16Th://16分
                    canvas.DrawLine(rx1, y1, rx2, y1);
                    canvas.DrawLine(rx1, y2, rx2, y2);
                    D = y2;
                    break;
                case NoteTypeValue.Item32Nd://32分
                    canvas.DrawLine(rx1, y1, rx2, y1);
                    canvas.DrawLine(rx1, y2, rx2, y2);
                    canvas.DrawLine(rx1, y3, rx2, y3);
                    D = y3;
                    break;
            }
        }
        //绘制右侧的八分音符横线
        //根据当前断附件数量，画横线
        float yBeam = dirtyRect.Height / 2 + size.Height / 2 + 3;
        canvas.StrokeSize = 1;
        canvas.StrokeColor = color;
        foreach (var beam in note.Beam)
        {
            float x1 = 0;
            float x2 = 0;
            // Begin and forward hook extend from the text's right edge to the cell edge. Continue
            // draws on both sides, and end and backward hook draw only on the left, so
            // neighbouring cells form one unbroken line.
            if (beam.Value == BeamValue.Begin || beam.Value == BeamValue.ForwardHook)
            {
                x1 = dirtyRect.Width / 2 + size.Width / 2;
                x2 = dirtyRect.Width;
                canvas.DrawLine(x1, yBeam, x2, yBeam);
            }
            if (beam.Value == BeamValue.Continue)
            {
                x1 = 0;
                x2 = dirtyRect.Width / 2 - size.Width / 2;
                canvas.DrawLine(x1, yBeam, x2, yBeam);
                x1 = dirtyRect.Width / 2 + size.Width / 2;
                x2 = dirtyRect.Width;
                canvas.DrawLine(x1, yBeam, x2, yBeam);
            }
            if (beam.Value == BeamValue.End || beam.Value == BeamValue.BackwardHook)
            {
                x1 = 0;
                x2 = dirtyRect.Width / 2 - size.Width / 2;
                canvas.DrawLine(x1, yBeam, x2, yBeam);
            }
            yBeam = yBeam + 3;
        }

        //根据音符，计算、D、的位置  
        if (note.Pitch is not null)
        {
            if (NI is not null)
            {
                // Octave 4 gets no dots; octave 6 gives two dots above, and octave 3 gives one dot
                // below.
                int octave = NI.Octave - 4; //默认是4;C4-2
                //绘制点
                if (octave > 0)
                {
                    // Upper dots start at the text top and step up 4 units each, and Y moves with
                    // them so slurs clear the dots.
                    Y = dirtyRect.Height / 2 - size.Height / 2;
                    for (int i = 0; i < octave; i++)
                    {
                        Y = Y - 4;
                        canvas.FillColor = color;
                        canvas.FillCircle(X, Y, 1.5f);
                    }
                }
                if (octave < 0)
                {
                    // Lower dots step 4 units below D; for an eighth note, the first sits at the
                    // underline height plus 4.
                    for (int i = 0; i < -octave; i++)
                    {
                        D = D + 4;
                        canvas.FillColor = color;
                        canvas.FillCircle(X, D, 1.5f);
                    }
                }


            }
        }

        //演奏记号
        foreach (var notation in note.Notations)
        {
            // Recomputed for each notation from Y, which may already have been raised by octave
            // dots. Each further slur within one notation is drawn 5 units higher.
            float slurY = Y - fontsize / 2 - 1; //留出一个空隙;
            foreach (var slur in notation.Slur)
            {
                // A start draws a curved hook at X and a line to the right edge; a stop mirrors it
                // from the left edge. A continue spans the full width, so a slur runs across the
                // cells between its ends.
                if (slur.Type == StartStopContinue.Start)
                {//开始,绘制段落连接线
                    canvas.StrokeSize = 1;
                    canvas.StrokeColor = color;
                    canvas.DrawArc(X, slurY, fontsize, fontsize, 180, 90, true, false);
                    canvas.DrawLine(X + fontsize / 2, slurY, dirtyRect.Width, slurY);

                }
                if (slur.Type == StartStopContinue.Stop)
                {
                    canvas.StrokeSize = 1;
                    canvas.StrokeColor = color;
                    canvas.DrawArc(X - fontsize, slurY, fontsize, fontsize, 90, 0, true, false);
                    canvas.DrawLine(0, slurY, X - fontsize / 2, slurY);

                }
                if (slur.Type == StartStopContinue.Continue)
                {
                    canvas.StrokeSize = 1;
                    canvas.StrokeColor = color;
                    canvas.DrawLine(0, slurY, dirtyRect.Width, slurY);
                }

                slurY = slurY - 5;
            }
        }

    }
    /// <summary>
    /// Maps step letters C to B onto digits 1 to 7; any other string returns an empty string, so no
    /// digit is drawn.
    /// </summary>
    public string GetJPCKeyStep(string step)
    {
        switch (step)
        {
            case "C":
                return "1";
            case "D":
                return "2";
            case "E":
                return "3";
            case "F":
                return "4";
            case "G":
                return "5";
            case "A":
                return "6";
            case "B":
                return "7";
            default:
                return "";
        }
    }

    /// <summary>
    /// Returns the step, octave and accidental mark to draw for the note in the given key. Only
    /// alter values of exactly -1 or 1 produce "b" or "#"; any other alter gets no mark.
    /// </summary>
    public NoteInfo GetJPCKeyNote(Note note, string key)
    {
        // In C the written pitch is returned as is, without a MIDI round trip.
        if(key=="C")
        {
            NoteInfo noteInfo = new NoteInfo();
            noteInfo.Step = note.Pitch.Step.ToString();
            noteInfo.Octave = Convert.ToInt32(note.Pitch.Octave);
            noteInfo.Alter = "";
            if (note.Pitch.AlterSpecified)
            {
                if (note.Pitch.Alter == -1)
                {
                    noteInfo.Alter = "b";
                }
                if (note.Pitch.Alter == 1)
                {
                    noteInfo.Alter = "#";
                }
            }
            return noteInfo;            
        }
        else
        {

            NoteInfo noteInfo = new NoteInfo();
            noteInfo.Step = note.Pitch.Step.ToString();
            noteInfo.Octave = Convert.ToInt32(note.Pitch.Octave);
            noteInfo.Alter = "";
            if (note.Pitch.AlterSpecified)
            {
                if (note.Pitch.Alter == -1)
                {
                    noteInfo.Alter = "b";
                }
                if (note.Pitch.Alter == 1)
                {
                    noteInfo.Alter = "#";
                }
            }

            // Other keys go through a semitone number so the shift can carry across octave
            // boundaries before being spelled again.
            int mid = NoteMIDIConvert.NoteInfoToMidi(noteInfo);
            // Semitone distance from C to the key's tonic. B and bC use -1 and bB uses -2, so
            // those tonics are shifted up rather than down; an unlisted key keeps 0.
            int changeM = 0;//变化量
            //根据调号，计算对应mid的变化量
            if (key == "C")
                changeM = 0;
            else if (key == "D")
                changeM = 2;
            else if (key == "E")
                changeM = 4;
            else if(key == "F")
                changeM = 5;
            else if(key == "G")
                changeM = 7;
            else if(key=="A")
                changeM = 9;            
            else if(key=="B")
                changeM = -1;

            else if(key=="#F")
                changeM = 6;
            else if(key=="#C")
                changeM = 1;

            else if(key == "bC")
                changeM = -1;
            else if(key== "bG")
                changeM = 6;
            else if(key=="bD")
                changeM = 1;
            else if(key=="bA") 
                changeM = 8;
            else if (key == "bE")
                changeM = 3;
            else if (key == "bB")
                changeM = -2;

            // Subtracting the offset moves the tonic onto the C pitch class. For example, in "G"
            // the offset is 7, so a G moves down seven semitones to a C and is drawn as 1, with
            // its octave taken from the shifted number.
            return NoteMIDIConvert.MidiToNoteInfo(mid - changeM);

        }

    }

}
