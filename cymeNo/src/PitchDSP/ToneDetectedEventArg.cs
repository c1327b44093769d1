using System;

namespace PitchDSP
{
    /// <summary>
    /// One analysed block of sound. PitchFrequence is -1 when the block has no pitch (silence or noise);
    /// the note fields are then 0.
    /// </summary>
    public class ToneDetectedEventArg : EventArgs
    {
        /// <summary>Detected frequency in Hz, or -1.</summary>
        public double PitchFrequence { get; set; } = -1;

        /// <summary>Frequency of the nearest equal-tempered note.</summary>
        public double NoteFrequence { get; set; }

        /// <summary>Nearest note, numbered as NoteMIDIConvert (C4 = 48, A4 = 57).</summary>
        public double Note { get; set; }

        /// <summary>Note name without octave, e.g. "A" or "#C".</summary>
        public string NoteString { get; set; } = "";

        public int Octave { get; set; }

        /// <summary>Offset of the detected frequency from the nearest note, -50 to 50.</summary>
        public int Cents { get; set; }

        /// <summary>Level of the block: 20·log10 of its RMS in 16-bit sample units (0 for silence, about 87 at full scale).</summary>
        public double VolumeDB { get; set; }

        /// <summary>When the block was captured.</summary>
        public DateTime DataDateTime { get; set; }

        /// <summary>When the analysis finished.</summary>
        public DateTime DetectDateTime { get; set; }
    }
}
