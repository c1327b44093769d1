/*
 * Converts between note spellings and semitone numbers, and spells notes for numbered notation
 * relative to a key. NoteInfo holds a pitch read from a MusicXML Note. NoteInfoToMidi and
 * MidiToNoteInfo map that spelling to and from an integer through two twelve-entry tables indexed
 * by semitones above C. GetJPCKeyStep turns a step letter into a digit. GetJPCKeyNote builds on
 * MidiToNoteInfo.
 */
using MusicXmlSchema;

namespace cymeNo.Helper
{
    /// <summary>
    /// A pitch spelled as a step letter, an integer octave, and an accidental that is "", "b" or
    /// "#".
    /// </summary>
    public class NoteInfo
    {

        public string Step;
        public int Octave;
        public string Alter;

        /// <summary>
        /// An alter of -1 becomes "b" and 1 becomes "#". Any other value, such as 2, or an
        /// unspecified alter, leaves Alter empty.
        /// </summary>
        public NoteInfo(Note n)
        {
            Step = n.Pitch.Step.ToString();
            Octave = System.Convert.ToInt32(n.Pitch.Octave);
            Alter = "";
            if (n.Pitch.AlterSpecified)
            {
                if (n.Pitch.Alter == -1)
                    Alter = "b";
                if (n.Pitch.Alter == 1)
                    Alter = "#";
            }
        }

        /// <summary>
        /// Leaves every field unset, for MidiToNoteInfo to fill in.
        /// </summary>
        public NoteInfo()
        {

        }
    }

    public static class NoteMIDIConvert
    {
        /// <summary>
        /// Position in the array is semitones above C. The accidental is written before the letter
        /// to match the Alter + Step lookup key.
        /// </summary>
        public static string[] SharpStep = new string[]{
        "C",
        "#C",
        "D",
        "#D",
        "E",
        "F",
        "#F",
        "G",
        "#G",
        "A",
        "#A",
        "B"
        };

        /// <summary>
        /// Flat spellings in the same semitone order, used only when Alter is "b".
        /// </summary>
        public static string[] bStep = new string[]{
        "C",
        "bD",
        "D",
        "bE",
        "E",
        "F",
        "bG",
        "G",
        "bA",
        "A",
        "bB",
        "B"
        };

        /// <summary>
        /// Example: Step "D", Alter "#", Octave 4 looks up "#D" at index 3 and gives 4 * 12 + 3 =
        /// 51. A spelling in neither table, such as "#E" or "bC", gets index -1, one below that
        /// octave's C.
        /// </summary>
        public static int NoteInfoToMidi(NoteInfo note)
        {
            int step = 0;
            if (note.Alter == "#")
            {
                step = Array.IndexOf(SharpStep, note.Alter + note.Step);
            }
            else if (note.Alter == "b")
            {
                step = Array.IndexOf(bStep, note.Alter + note.Step);
            }
            else
            {
                step = Array.IndexOf(SharpStep, note.Alter + note.Step);
            }

            // No extra offset is added, so octave 5 C is 60 and octave 0 C is 0.
            return note.Octave * 12 + step;
        }

        /// <summary>
        /// Always spells with sharps. For example, 61 gives octave 5 and remainder 1, which is
        /// "#C". A negative midi gives a negative remainder and an out-of-range index.
        /// </summary>
        public static NoteInfo MidiToNoteInfo(int midi)
        {
            NoteInfo note = new NoteInfo();
            note.Octave = midi / 12;
            int i = midi % 12;
            char[] alterAndStep = SharpStep[i].ToCharArray();
            // Every table entry has one or two characters, so one of these branches always sets
            // the fields.
            if (alterAndStep.Length == 1)
            {
                note.Alter = "";
                note.Step = alterAndStep[0].ToString();
            }
            else if (alterAndStep.Length == 2)
            {
                note.Alter = alterAndStep[0].ToString();
                note.Step = alterAndStep[1].ToString();
            }

            return note;
        }

        /// <summary>
        /// Maps a natural step letter to its digit, C as "1" through B as "7". Any other string,
        /// including accidental-prefixed steps, gives "".
        /// </summary>
        public static string GetJPCKeyStep(string step)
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
        /// Subtracts the key's offset, its tonic in semitones above C in the octave the score's
        /// drawn notes use (B and bC -1, bB -2), from midi before spelling it, so key "D" with 62
        /// gives 60, C. An unrecognised key keeps offset 0, like C.
        /// </summary>
        public static NoteInfo GetJPCKeyNote(int midi, string key)
        {
            int step = 0;
            if (key == "C")
            {
                step = 0;
            }
            else if (key == "D")
            {
                step = 2;
            }
            else if (key == "E")
            {
                step = 4;
            }
            else if (key == "F")
            {
                step = 5;
            }
            else if (key == "G")
            {
                step = 7;
            }
            else if (key == "A")
            {
                step = 9;
            }
            else if (key == "B")
            {
                step = -1;
            }
            else if (key == "#F")
            {
                step = 6;
            }
            else if (key == "#C")
            {
                step = 1;
            }
            else if (key == "bC")
            {
                step = -1;
            }
            else if (key == "bG")
            {
                step = 6;
            }
            else if (key == "bD")
            {
                step = 1;
            }
            else if (key == "bA")
            {
                step = 8;
            }
            else if (key == "bE")
            {
                step = 3;
            }
            else if (key == "bB")
            {
                step = -2;
            }

            // Example: key "bB" with midi 58 gives 58 - (-2) = 60, spelled as C in octave 5.
            return MidiToNoteInfo(midi - step);
        }
    }
}
