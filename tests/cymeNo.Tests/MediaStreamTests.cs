using Android.App;
using Android.Media;
using MediaStream;

namespace cymeNo.Tests;

[Collection("Microphone")]
public class MediaStreamTests
{
    /// <summary>0.5 s of 8 kHz 16-bit mono, a ramp so that every sample differs, given to the microphone stand-in.</summary>
    static byte[] MicrophoneRamp()
    {
        AndroidHost.Start();
        var pcm = new byte[8000];
        for (int i = 0; i < pcm.Length / 2; i++)
            BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), (short)(i * 7 - 14000));
        string wav = Path.Combine(Path.GetTempPath(), $"mic-{Guid.NewGuid():N}.wav");
        using (var writer = new BinaryWriter(File.Create(wav)))
        {
            writer.Write("RIFF"u8); writer.Write(36 + pcm.Length); writer.Write("WAVEfmt "u8);
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000);
            writer.Write((short)2); writer.Write((short)16); writer.Write("data"u8); writer.Write(pcm.Length); writer.Write(pcm);
        }
        Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", wav);
        return pcm;
    }

    [Fact]
    public void SoundStreamDeliversTheMicrophoneWavInChunksOfTheSizeInitAsks()
    {
        // Five 100 ms chunks of 1600 bytes.
        var pcm = MicrophoneRamp();
        var chunks = new List<byte[]>();
        var five = new ManualResetEventSlim();
        var sound = new SoundStream();
        sound.Init(8000, 16, 1, 100);
        sound.SoundDataDetected += (s, e) =>
        {
            // Only the first five: a chunk raised after StopWaveIn may carry AudioRecord's error code as its length.
            lock (chunks)
            {
                if (chunks.Count == 5) return;
                chunks.Add(e.Data[..e.Length]);
                if (chunks.Count == 5) five.Set();
            }
        };
        sound.StartWaveIn();
        Assert.True(five.Wait(TimeSpan.FromSeconds(10)));
        sound.StopWaveIn();
        sound.Dispose();
        Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null);

        Assert.All(chunks, c => Assert.Equal(1600, c.Length));
        Assert.Equal(pcm, chunks.SelectMany(c => c).ToArray());
    }

    [Fact]
    public void SoundStream_StartedAgainAfterAStop_DeliversAgain_AndDisposedWhileRecording_RaisesNoMore()
    {
        var pcm = MicrophoneRamp();
        var chunks = new List<byte[]>();
        var sound = new SoundStream();
        sound.Init(8000, 16, 1, 100);
        sound.SoundDataDetected += (s, e) => { lock (chunks) chunks.Add(e.Data[..Math.Max(e.Length, 0)]); };
        int Count() { lock (chunks) return chunks.Count; }
        try
        {
            sound.StartWaveIn();
            Assert.True(SpinWait.SpinUntil(() => Count() >= 2, 5000));
            sound.StopWaveIn();
            Thread.Sleep(300);
            lock (chunks) chunks.Clear();

            // Started again on the same instance, without a new Init: the microphone is heard again from its start.
            sound.StartWaveIn();
            Assert.True(SpinWait.SpinUntil(() => Count() >= 2, 5000), "no data after the second start");
            lock (chunks) Assert.Equal(pcm[..1600], chunks[0]);

            // Disposed while recording: the last chunk comes before Dispose returns, none after.
            sound.Dispose();
            int disposedAt = Count();
            Thread.Sleep(400);
            Assert.Equal(disposedAt, Count());
        }
        finally { Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null); }
    }

    /// <summary>The next sound the speaker stand-in plays to its end or its stop.</summary>
    static (byte[] Pcm, int Channels, int BytesPerSample) NextHeard()
    {
        (byte[], int, int) heard = default;
        Assert.True(SpinWait.SpinUntil(() => AudioTrack.Heard.TryDequeue(out heard), 5000), "nothing played");
        return heard;
    }

    [Fact]
    public void Playback_PlaysTheWholeSound_AsItsData_InTheFormatInitSet()
    {
        AndroidHost.Start();
        AudioTrack.Heard.Clear();
        var sound = new SoundStream();
        // A byte array: 0.2 s of 8 kHz 16-bit stereo. Just the data is heard (no WAV header, nothing after it), to its end.
        sound.Init(8000, 16, 2, 100);
        var pcm = Enumerable.Range(0, 6400).Select(i => (byte)(i * 13 + 1)).ToArray();
        sound.PlayByteArrayAsync(pcm);
        var heard = NextHeard();
        Assert.Equal((2, 2), (heard.Channels, heard.BytesPerSample));
        Assert.Equal(pcm, heard.Pcm);

        // A stream: 0.25 s of 48 kHz 32-bit stereo.
        sound.Init(48000, 32, 2, 100);
        pcm = Enumerable.Range(0, 96000).Select(i => (byte)(i * 7 + 3)).ToArray();
        sound.PlayStreamAsync(new MemoryStream(pcm));
        heard = NextHeard();
        Assert.Equal((2, 4), (heard.Channels, heard.BytesPerSample));
        Assert.Equal(pcm, heard.Pcm);
    }
}
