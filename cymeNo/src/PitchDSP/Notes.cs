using System;

namespace PitchDSP
{
    /// <summary>
    /// Note numbers as the app counts them (NoteMIDIConvert): octave * 12 + semitone above C, so C4 = 48
    /// and A4 = 57.
    /// </summary>
    public static class Notes
    {
        public const int A4Note = 57;

        public static readonly string[] NoteNames = { "C", "#C", "D", "#D", "E", "F", "#F", "G", "#G", "A", "#A", "B" };

        /// <summary>Name of a note without its octave, e.g. 61 gives "#C".</summary>
        public static string NoteString(double note)
        {
            int n = (int)Math.Round(note);
            return NoteNames[((n % 12) + 12) % 12];
        }

        /// <summary>Octave of a note, e.g. 57 gives 4.</summary>
        public static int Octave(double note)
        {
            return (int)Math.Floor(Math.Round(note) / 12.0);
        }

        /// <summary>Name and octave, e.g. 57 gives "A4" and 49 gives "#C4".</summary>
        public static string NoteOctaveString(double note)
        {
            return NoteString(note) + Octave(note).ToString();
        }

        /// <summary>Equal-tempered frequency of a note for the given A4 reference.</summary>
        public static double FrequencyFromNote(double note, double a4Freq = 440)
        {
            return a4Freq * Math.Pow(2, (note - A4Note) / 12.0);
        }

        /// <summary>Fractional note number of a frequency for the given A4 reference.</summary>
        public static double NoteFromFrequency(double frequency, double a4Freq = 440)
        {
            return A4Note + 12 * Math.Log2(frequency / a4Freq);
        }
    }
}
