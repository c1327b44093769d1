// Stand-in for Android's Android.Media audio classes (this machine has no Android device).
// The microphone (AudioRecord) reads 16-bit PCM from the WAV file named by the setting CYMENO_MIC_WAV,
// paced in real time, and gives silence when it is unset; the speaker (AudioTrack) takes what is
// written and plays it in the background from Play until Stop or the end of the sound, keeping what
// was heard for tests (AudioTrack.Heard).
namespace Android.Media
{
    public enum Encoding { Default = 1, Pcm16bit = 2, Pcm8bit = 3, PcmFloat = 4, Pcm32bit = 22 }
    public enum ChannelIn { Mono = 16, Stereo = 12 }
    public enum ChannelOut { Mono = 4, Stereo = 12 }
    public enum AudioSource { Default = 0, Mic = 1 }
    public enum State { Uninitialized = 0, Initialized = 1 }
    public enum Stream { Music = 3 }
    public enum AudioTrackMode { Static = 0, Stream = 1 }

    public class AudioRecord : IDisposable
    {
        readonly int sampleRate;
        readonly int channels;
        readonly int bytesPerSample;
        byte[] pcm;
        int pcmPos;
        DateTime started;
        long bytesGiven;
        bool recording;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
            channels = channelConfig == ChannelIn.Stereo ? 2 : 1;
            bytesPerSample = audioFormat == Encoding.Pcm32bit ? 4 : 2;
            State = bufferSizeInBytes > 0 ? State.Initialized : State.Uninitialized;
        }

        public State State { get; private set; }

        public void StartRecording()
        {
            pcm = LoadMicrophoneWav(sampleRate, channels, bytesPerSample);
            pcmPos = 0;
            bytesGiven = 0;
            started = DateTime.UtcNow;
            recording = true;
        }

        /// <summary>Fills the buffer with the next samples of the microphone file, waiting until they are due.</summary>
        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (!recording)
                return -3;
            long due = (long)((DateTime.UtcNow - started).TotalSeconds * sampleRate * channels * bytesPerSample);
            long wait = bytesGiven + sizeInBytes - due;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds((double)wait / (sampleRate * channels * bytesPerSample)));
            int n = 0;
            if (pcm != null)
            {
                n = Math.Min(sizeInBytes, pcm.Length - pcmPos);
                Array.Copy(pcm, pcmPos, audioData, offsetInBytes, n);
                pcmPos += n;
            }
            Array.Clear(audioData, offsetInBytes + n, sizeInBytes - n);
            bytesGiven += sizeInBytes;
            return sizeInBytes;
        }

        public void Stop() => recording = false;

        public void Dispose()
        {
            recording = false;
            State = State.Uninitialized;
        }

        /// <summary>Reads the PCM data of CYMENO_MIC_WAV as the format asked for; null when unset.</summary>
        static byte[] LoadMicrophoneWav(int sampleRate, int channels, int bytesPerSample)
        {
            string path = Environment.GetEnvironmentVariable("CYMENO_MIC_WAV");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            using var reader = new BinaryReader(File.OpenRead(path));
            reader.ReadBytes(12);
            short fileChannels = 1, fileBits = 16;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string id = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (id == "fmt ")
                {
                    byte[] fmt = reader.ReadBytes(size);
                    fileChannels = BitConverter.ToInt16(fmt, 2);
                    fileBits = BitConverter.ToInt16(fmt, 14);
                }
                else if (id == "data")
                {
                    byte[] data = reader.ReadBytes(size);
                    return Convert(data, fileChannels, fileBits, channels, bytesPerSample);
                }
                else
                    reader.ReadBytes(size + (size & 1));
            }
            return null;
        }

        static byte[] Convert(byte[] data, int fileChannels, int fileBits, int channels, int bytesPerSample)
        {
            if (fileChannels == channels && fileBits == 16 && bytesPerSample == 2)
                return data;
            int frames = data.Length / (fileChannels * fileBits / 8);
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            for (int i = 0; i < frames; i++)
            {
                int at = i * fileChannels * fileBits / 8;
                short sample = fileBits == 16 ? BitConverter.ToInt16(data, at) : (short)((data[at] - 128) << 8);
                for (int c = 0; c < channels; c++)
                {
                    if (bytesPerSample == 4) writer.Write(sample << 16);
                    else writer.Write(sample);
                }
            }
            return output.ToArray();
        }
    }

    public class AudioTrack
    {
        /// <summary>What the speaker played, a sound per Stop: the bytes heard and their channels and bytes per sample.</summary>
        public static readonly System.Collections.Concurrent.ConcurrentQueue<(byte[] Pcm, int Channels, int BytesPerSample)> Heard = new();

        readonly int channels;
        readonly int bytesPerSample;
        readonly int bytesPerSecond;
        readonly MemoryStream written = new();
        DateTime started;
        bool playing;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            channels = channelConfig == ChannelOut.Stereo ? 2 : 1;
            bytesPerSample = audioFormat == Encoding.Pcm32bit ? 4 : audioFormat == Encoding.Pcm8bit ? 1 : 2;
            bytesPerSecond = sampleRateInHz * channels * bytesPerSample;
        }

        public Task<int> WriteAsync(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            written.Write(audioData, offsetInBytes, sizeInBytes);
            return Task.FromResult(sizeInBytes);
        }

        /// <summary>Starts playing what was written and returns at once, as on the phone.</summary>
        public void Play()
        {
            started = DateTime.UtcNow;
            playing = true;
        }

        /// <summary>
        /// Stops playing: what was heard is what the time since Play covered, up to the whole sound (give or take the
        /// few milliseconds by which a timer and this clock may differ).
        /// </summary>
        public void Stop()
        {
            if (!playing)
                return;
            playing = false;
            long frame = channels * bytesPerSample;
            long heard = Math.Min(written.Length, (long)(((DateTime.UtcNow - started).TotalSeconds + 0.01) * bytesPerSecond) / frame * frame);
            Heard.Enqueue((written.ToArray()[..(int)heard], channels, bytesPerSample));
        }

        public void Release()
        {
            Stop();
            written.SetLength(0);
        }
    }
}
