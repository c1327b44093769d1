using System;

namespace PitchDSP
{
    /// <summary>
    /// Pitch detector for 16-bit little-endian mono PCM blocks, using the YIN method (cumulative mean
    /// normalised difference with an absolute threshold and parabolic interpolation). It keeps the most
    /// recent samples, enough for two periods of minFreq, and raises ToneDetected once per block given to
    /// ProcessData.
    /// </summary>
    public class PitchAnalysis
    {
        private const double YinThreshold = 0.15;
        // Blocks quieter than this RMS (16-bit units) carry no usable pitch.
        private const double MinRms = 10;

        private readonly int sampleRate;
        private readonly int minLag;
        private readonly int maxLag;
        private readonly float[] history;
        private int filled;

        /// <summary>Reference frequency of A4 in Hz, used to name notes and count cents.</summary>
        public double AFrequenceValue { get; set; }

        public event EventHandler<ToneDetectedEventArg> ToneDetected;

        public PitchAnalysis(int sampleRate, int minFreq, int maxFreq, double a4Freq, int bufferMilliSeconds)
        {
            this.sampleRate = sampleRate;
            AFrequenceValue = a4Freq;
            minLag = Math.Max(2, sampleRate / Math.Max(1, maxFreq));
            maxLag = Math.Max(minLag + 2, (int)Math.Ceiling((double)sampleRate / Math.Max(1, minFreq)));
            int blockSamples = sampleRate * bufferMilliSeconds / 1000;
            history = new float[Math.Max(2 * maxLag, blockSamples)];
        }

        /// <summary>Analyses one block of 16-bit PCM captured at dataDateTime.</summary>
        public void ProcessData(byte[] data, DateTime dataDateTime)
        {
            if (data == null) return;
            int count = data.Length / 2;
            double sumSquares = 0;
            float[] block = new float[count];
            for (int i = 0; i < count; i++)
            {
                block[i] = (short)(data[2 * i] | (data[2 * i + 1] << 8));
                sumSquares += (double)block[i] * block[i];
            }
            Append(block);

            ToneDetectedEventArg e = new ToneDetectedEventArg();
            e.DataDateTime = dataDateTime;
            double rms = count == 0 ? 0 : Math.Sqrt(sumSquares / count);
            e.VolumeDB = rms > 1 ? 20 * Math.Log10(rms) : 0;

            double frequency = rms < MinRms ? -1 : DetectFrequency();
            if (frequency > 0)
            {
                double a4 = AFrequenceValue > 0 ? AFrequenceValue : 440;
                double exact = Notes.NoteFromFrequency(frequency, a4);
                double note = Math.Round(exact);
                e.PitchFrequence = frequency;
                e.Note = note;
                e.NoteFrequence = Notes.FrequencyFromNote(note, a4);
                e.Cents = (int)Math.Round((exact - note) * 100);
                e.NoteString = Notes.NoteString(note);
                e.Octave = Notes.Octave(note);
            }
            e.DetectDateTime = DateTime.Now;
            ToneDetected?.Invoke(this, e);
        }

        // Keeps the newest history.Length samples.
        private void Append(float[] block)
        {
            if (block.Length >= history.Length)
            {
                Array.Copy(block, block.Length - history.Length, history, 0, history.Length);
                filled = history.Length;
                return;
            }
            int keep = Math.Min(filled, history.Length - block.Length);
            Array.Copy(history, filled - keep, history, 0, keep);
            Array.Copy(block, 0, history, keep, block.Length);
            filled = keep + block.Length;
        }

        /// <summary>YIN over the kept samples; -1 when no period is clear enough.</summary>
        private double DetectFrequency()
        {
            int lagLimit = Math.Min(maxLag, filled / 2);
            if (lagLimit <= minLag + 1) return -1;
            int width = filled - lagLimit;

            double[] d = new double[lagLimit + 1];
            for (int tau = 1; tau <= lagLimit; tau++)
            {
                double sum = 0;
                for (int j = 0; j < width; j++)
                {
                    double diff = history[j] - history[j + tau];
                    sum += diff * diff;
                }
                d[tau] = sum;
            }

            // Cumulative mean normalised difference.
            double[] cmnd = new double[lagLimit + 1];
            cmnd[0] = 1;
            double running = 0;
            for (int tau = 1; tau <= lagLimit; tau++)
            {
                running += d[tau];
                cmnd[tau] = running == 0 ? 1 : d[tau] * tau / running;
            }

            int best = -1;
            for (int tau = minLag; tau <= lagLimit; tau++)
            {
                if (cmnd[tau] < YinThreshold)
                {
                    while (tau + 1 <= lagLimit && cmnd[tau + 1] < cmnd[tau]) tau++;
                    best = tau;
                    break;
                }
            }
            if (best < 0) return -1;

            double period = best;
            if (best > 1 && best < lagLimit)
            {
                double a = cmnd[best - 1], b = cmnd[best], c = cmnd[best + 1];
                double denom = a - 2 * b + c;
                if (denom != 0) period = best + 0.5 * (a - c) / denom;
            }
            return sampleRate / period;
        }
    }
}
