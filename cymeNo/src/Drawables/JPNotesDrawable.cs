/*
 * Draws a list of MusicXML notes in numbered notation. Each pitch becomes a digit from 1 to 7
 * relative to the key, and a rest becomes 0. Whole and half notes are spread over equal slots, and
 * dots, duration underlines, beams, octave dots and slur arcs are drawn around the digit. Draw
 * handles the notes in order inside dirtyRect and translates every note after the first by -curH
 * on y; curH grows by 30 per note. For each pitch, GetJPCKeyNote shifts it by the key's semitone
 * offset through a MIDI number, and GetJPCKeyStep turns the resulting letter into its digit.
 * Within one note, x_circle and the y bounds are set early and reused by the later marks.
 */
using Microsoft.Maui.Graphics;
using cymeNo.Helper;
using MusicXmlSchema;
using System;
using System.Collections.Generic;

namespace cymeNo.Drawables;
class JPNotesDrawable : IDrawable
{
    List<Note> notes;
    Color color;
    Microsoft.Maui.Graphics.Font font;
    float fontsize;
    string key;

    /// <summary>
    /// Reset to 0 at the start of Draw, so note n is shifted by 30 × n. Because it is 0 only for
    /// the first note, it also decides whether SaveState and RestoreState are called.
    /// </summary>
    public float curH = 0;   // 当前绘制的高度

    /// <summary>
    /// k is compared literally in GetJPCKeyNote against names such as "C", "#F" or "bB". Any other
    /// value leaves the offset at 0.
    /// </summary>
    public JPNotesDrawable(List<Note> ns, Color c, Microsoft.Maui.Graphics.Font f, float fs, string k)
    {
        notes = ns;
        color = c;
        font = f;
        fontsize = fs;
        key = k;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // 横着绘制简谱
        curH = 0;
        foreach (var note in notes)
        {
            // 绘制位置发生改变
            if (this.curH > 0)
            {
                canvas.SaveState();
                canvas.Translate(0, -curH);
            }
            SizeF size;
            // Starting estimates: long notes narrow x_circle to the centre of their first slot,
            // and both y values are recomputed later from the measured text height.
            float x_circle = dirtyRect.Width / 2;
            float y_circle = dirtyRect.Height / 2 - fontsize / 2;
            float yy_circle = dirtyRect.Height / 2 + fontsize / 2;
            // A rest with a type fills every slot with "0". A whole rest uses 4 slots, or 6 when
            // dotted, and a half rest uses 2, or 3 when dotted. For example, at width 120 an
            // undotted whole rest has w = 30, zeros at x = 0, 30, 60 and 90, and x_circle = 15.
            if (note.Rest != null)
            {
                canvas.FontColor = color;
                canvas.FontSize = fontsize;
                canvas.Font = this.font;
                float x = 0;
                string data = "0";
                if (note.Type != null)
                {
                    if (note.Type.Value == NoteTypeValue.Whole)
                    {
                        float w;
                        if(note.Dot != null && note.Dot.Count > 0)
                        {
                            w = dirtyRect.Width / 6;
                            for (int i = 0; i < 6; i++)
                            {
                                canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                                x += w;
                            }
                        }
                        else
                        {
                            w = dirtyRect.Width / 4;
                            for (int i = 0; i < 4; i++)
                            {
                                canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                                x += w;
                            }
                        }
                        x_circle = w / 2;
                    }
                    else if (note.Type.Value == NoteTypeValue.Half)
                    {
                        float w;
                        if (note.Dot != null && note.Dot.Count > 0)
                        {
                            w = dirtyRect.Width / 3;
                            for (int i = 0; i < 3; i++)
                            {
                                canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                                x += w;
                            }
                        }
                        else
                        {
                            w = dirtyRect.Width / 2;
                            for (int i = 0; i < 2; i++)
                            {
                                canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                                x += w;
                            }
                        }
                        x_circle = w / 2;
                    }
                    else
                    {
                        canvas.DrawString(data, 0, 0, dirtyRect.Width, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                        x_circle = dirtyRect.Width / 2;
                    }
                }
                else if (note.Rest.MeasureSpecified && note.Rest.Measure == YesNo.Yes)
                {
                    canvas.DrawString(data, 0, 0, dirtyRect.Width, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                    x_circle = dirtyRect.Width / 2;
                }
            }

            NoteInfo noteInfo = null;
            if (note.Pitch != null)
            {
                canvas.FontColor = color;
                canvas.FontSize = fontsize;
                canvas.Font = this.font;
                // The step comes back as a letter after the key shift and is then mapped to its
                // digit. Alter is "b", "#" or "", and only a non-empty value draws an accidental.
                noteInfo = GetJPCKeyNote(note, key);
                string data = GetJPCKeyStep(noteInfo.Step);
                string alter = noteInfo.Alter;
                float w;
                // Whole notes take 4 slots, the first the digit and the rest "-" extenders, or 6
                // slots when dotted; half notes take 2 slots, or 3 when dotted. Other notes, and
                // one without a type, take one slot.
                if (note.Type != null && note.Type.Value == NoteTypeValue.Whole)
                {
                    if (note.Dot != null && note.Dot.Count > 0)
                    {
                        w = dirtyRect.Width / 6;
                        float x = 0;
                        canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                        x += w;
                        for (int i = 0; i < 5; i++)
                        {
                            canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                            x += w;
                        }
                    }
                    else
                    {
                        w = dirtyRect.Width / 4;
                        float x = 0;
                        canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                        x += w;
                        for (int i = 0; i < 3; i++)
                        {
                            canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                            x += w;
                        }
                    }
                    // Moving x_circle to the centre of the first slot places the octave dots over
                    // the digit rather than over the middle of the row.
                    x_circle = w / 2;
                }
                else if (note.Type != null && note.Type.Value == NoteTypeValue.Half)
                {
                    if (note.Dot != null && note.Dot.Count > 0)
                    {
                        w = dirtyRect.Width / 3;
                        float x = 0;
                        canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                        x += w;
                        canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                        x += w;
                        canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                    }
                    else
                    {
                        w = dirtyRect.Width / 2;
                        float x = 0;
                        canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                        x += w;
                        canvas.DrawString("-", x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                    }
                    x_circle = w / 2;
                }
                else
                {
                    w = dirtyRect.Width;
                    float x = 0;
                    canvas.DrawString(data, x, 0, w, dirtyRect.Height, HorizontalAlignment.Center, VerticalAlignment.Center);
                    x_circle = dirtyRect.Width / 2;
                }

                // The accidental is drawn at two thirds of the font size, in a square box left of
                // the first slot's centre, with its bottom on the digit's estimated bottom. For
                // example, with fontsize 18 and w 30: alterSize = 12 and x = 15 − 9 − 6 = 0.
                if (alter != "")
                {
                    float alterSize = fontsize * 2.0f / 3.0f;
                    canvas.FontSize = alterSize;
                    canvas.DrawString(alter, w / 2 - fontsize / 2 - alterSize / 2, dirtyRect.Height / 2 + fontsize / 2 - alterSize, alterSize, alterSize, HorizontalAlignment.Center, VerticalAlignment.Center);
                }
            }

            // Only types other than half and whole get round dots: one dot of radius 1.5 per Dot
            // entry, starting just right of the centre and 4 units apart. Half and whole notes
            // already show their dot as extra slots.
            if (note.Type != null)
            {
                if (note.Type.Value != NoteTypeValue.Half && note.Type.Value != NoteTypeValue.Whole)
                {
                    float x = dirtyRect.Width / 2 + fontsize / 2;
                    for (int i = 0; i < note.Dot.Count; i++)
                    {
                        canvas.FillColor = color;
                        canvas.FillCircle(x, dirtyRect.Height / 2, 1.5f);
                        x += 4;
                    }
                }
            }

            // The measured size places the underlines, beams and octave dots. For a pitched note,
            // the string measured is the pitch's step name.
            if (note.Rest != null)
            {
                size = canvas.GetStringSize("0", this.font, fontsize);
            }
            else if (note.Pitch != null)
            {
                size = canvas.GetStringSize(note.Pitch.Step.ToString(), this.font, fontsize);
            }
            else
            {
                size = canvas.GetStringSize("0", this.font, fontsize);
            }

            // Replaces the fontsize-based bounds with the measured text height. The underline and
            // octave code below moves them further.
            y_circle = dirtyRect.Height / 2 - size.Height / 2;
            yy_circle = dirtyRect.Height / 2 + size.Height / 2;
            // 根据类型修改点幅
            if (note.Type != null && note.Chord == null)
            {
                float y = dirtyRect.Height / 2 + size.Height / 2 + 3;
                float y2 = y + 3;
                float y3 = y2 + 3;
                float x = dirtyRect.Width / 2 - size.Width / 2;
                float xx = dirtyRect.Width / 2 + size.Width / 2;

                canvas.StrokeSize = 1;
                canvas.StrokeColor = color;
                switch (note.Type.Value)
                {
                    case NoteTypeValue.Eighth:
                        {
                            canvas.DrawLine(x, y, xx, y);
                            yy_circle = y;
                            break;
                        }
                    case NoteTypeValue.Item16Th:
                        {
                            canvas.DrawLine(x, y, xx, y);
                            canvas.DrawLine(x, y2, xx, y2);
                            yy_circle = y2;
                            break;
                        }
                    case NoteTypeValue.Item32Nd:
                        {
                            canvas.DrawLine(x, y, xx, y);
                            canvas.DrawLine(x, y2, xx, y2);
                            canvas.DrawLine(x, y3, xx, y3);
                            yy_circle = y3;
                            break;
                        }
                }
            }


            // Starts at the same y as the first underline, so the first beam level lies on it;
            // each further beam level is drawn 3 units lower.
            float ys = dirtyRect.Height / 2 + size.Height / 2 + 3;
            canvas.StrokeSize = 1;
            canvas.StrokeColor = color;
            // 划线
            // 连续音符中划线

            foreach (Beam b in note.Beam)
            {
                float x = 0;
                float xx = 0;

                // Begin and forward hook draw from the digit's right edge to the right side of the
                // rect. End and backward hook draw from the left side to the digit's left edge.
                // Continue draws both pieces, so the line never crosses the digit.
                if (b.Value == BeamValue.Begin || b.Value == BeamValue.ForwardHook)
                {
                    x = dirtyRect.Width / 2 + size.Width / 2;
                    xx = dirtyRect.Width;
                    canvas.DrawLine(x, ys, xx, ys);
                }
                if (b.Value == BeamValue.Continue)
                {
                    x = 0;
                    xx = dirtyRect.Width / 2 - size.Width / 2;
                    canvas.DrawLine(x, ys, xx, ys);
                    x = dirtyRect.Width / 2 + size.Width / 2;
                    xx = dirtyRect.Width;
                    canvas.DrawLine(x, ys, xx, ys);
                }
                if (b.Value == BeamValue.End || b.Value == BeamValue.BackwardHook)
                {
                    x = 0;
                    xx = dirtyRect.Width / 2 - size.Width / 2;
                    canvas.DrawLine(x, ys, xx, ys);
                }

                ys += 3;
            }


            // 点幅 高音符和低音符的标记
            if (note.Pitch != null && noteInfo != null)
            {
                // The octave comes from the shifted pitch. Each octave above 4 adds a dot 4 units
                // higher, starting above the text top; each octave below 4 adds one 4 units lower,
                // below the last underline. For example, octave 6 gives dots at top − 4 and top −
                // 8, and y_circle ends on the highest dot.
                int Octave = noteInfo.Octave - 4; // 基于 C4 的音调是4
                if (Octave > 0)
                {
                    y_circle = dirtyRect.Height / 2 - size.Height / 2;
                    for (int i = 0; i < Octave; i++)
                    {
                        y_circle -= 4;
                        canvas.FillColor = color;
                        canvas.FillCircle(x_circle, y_circle, 1.5f);
                    }
                }
                if (Octave < 0)
                {
                    for (int i = 0; i < -Octave; i++)
                    {
                        yy_circle += 4;
                        canvas.FillColor = color;
                        canvas.FillCircle(x_circle, yy_circle, 1.5f);
                    }
                }
            }
            //연음표 표시

            foreach (var notation in note.Notations)
            {
                // Uses y_circle, which after high-octave dots is the top dot, so slurs clear those
                // dots. Each further slur in the same notation sits 5 units higher.
                float ssy = y_circle - (fontsize / 2) - 1;
                foreach (var slur in notation.Slur)
                {
                    if (slur.Type == StartStopContinue.Start)
                    {
                        canvas.StrokeSize = 1;
                        canvas.StrokeColor = color;
                        // A start draws a quarter arc at the digit and a line to the right side of
                        // the rect. A stop mirrors it toward the left side, and a continue spans
                        // the full width.
                        canvas.DrawArc(x_circle, ssy, fontsize, fontsize, 180, 90, true, false);
                        canvas.DrawLine(x_circle + fontsize / 2, ssy, dirtyRect.Width, ssy);
                    }
                    if (slur.Type == StartStopContinue.Stop)
                    {
                        canvas.StrokeSize = 1;
                        canvas.StrokeColor = color;
                        canvas.DrawArc(x_circle - fontsize, ssy, fontsize, fontsize, 90, 0, true, false);
                        canvas.DrawLine(0, ssy, x_circle - fontsize / 2, ssy);
                    }
                    if (slur.Type == StartStopContinue.Continue)
                    {
                        canvas.StrokeSize = 1;
                        canvas.StrokeColor = color;
                        canvas.DrawLine(0, ssy, dirtyRect.Width, ssy);
                    }
                    ssy -= 5;
                }
            }


            // curH has not changed since the check at the top of the loop, so this restores
            // exactly when SaveState was called.
            if (this.curH > 0)
            {
                canvas.RestoreState();
            }
            this.curH += 30;   // 增进高度
        }
    }


    /// <summary>
    /// 获取简谱对应的NOTE
    /// </summary>
    /// <param name="step"></param>
    /// <returns></returns>
    public string GetJPCKeyStep(string step)
    {
        switch (step)
        {
            case "C":
                {
                    return "1";
                }
            case "D":
                {
                    return "2";
                }
            case "E":
                {
                    return "3";
                }
            case "F":
                {
                    return "4";
                }
            case "G":
                {
                    return "5";
                }
            case "A":
                {
                    return "6";
                }
            case "B":
                {
                    return "7";
                }
        }

        return "";
    }

    /// <summary>
    /// For key "C", the written pitch is returned unchanged and no MIDI conversion takes place. For
    /// other keys, the pitch is built the same way, turned into a MIDI number, lowered by the key's
    /// semitone offset and turned back. For example, under "G" the pitch drops 7 semitones, so a
    /// written G comes out as C and is drawn as 1. Only alter values of -1 and 1 produce "b" or
    /// "#".
    /// </summary>
    public NoteInfo GetJPCKeyNote(Note note, string key)
    {
        if (key == "C")
        {
            NoteInfo noteInfo1 = new NoteInfo();
            {
                noteInfo1.Step = note.Pitch.Step.ToString();
                noteInfo1.Octave = Convert.ToInt32(note.Pitch.Octave);
                noteInfo1.Alter = "";
                if (note.Pitch.AlterSpecified)
                {
                    if (note.Pitch.Alter == -1)
                    {
                        noteInfo1.Alter = "b";
                    }
                    if (note.Pitch.Alter == 1)
                    {
                        noteInfo1.Alter = "#";
                    }
                }
            }
            return noteInfo1;
        }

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
        var midi = NoteMIDIConvert.NoteInfoToMidi(noteInfo);
        // midi - offset
        //C : 0
        //D 2
        //E 4
        //F 5
        //G 7
        //A 9
        //B - 1
        int offset = 0;
        // B and bC use -1, which raises the pitch one semitone instead of lowering it, and bB uses
        // -2. The spelling pairs #F/bG and #C/bD share the offsets 6 and 1. Unlisted keys keep 0
        // but still go through the MIDI conversion.
        if(key == "C")
        {
            offset = 0;
        }
        else if (key == "D")
        {
            offset = 2;
        }
        else if (key == "E")
        {
            offset = 4;
        }
        else if (key == "F")
        {
            offset = 5;
        }
        else if (key == "G")
        {
            offset = 7;
        }
        else if (key == "A")
        {
            offset = 9;
        }
        else if (key == "B")
        {
            offset = -1;
        }
        else if (key == "#F")
        {
            offset = 6;
        }
        else if (key == "#C")
        {
            offset = 1;
        }
        else if (key == "bC")
        {
            offset = -1;
        }
        else if (key == "bG")
        {
            offset = 6;
        }
        else if (key == "bD")
        {
            offset = 1;
        }
        else if (key == "bA")
        {
            offset = 8;
        }
        else if (key == "bE")
        {
            offset = 3;
        }
        else if (key == "bB")
        {
            offset = -2;
        }
        return NoteMIDIConvert.MidiToNoteInfo(midi - offset);
    }
}
