using Android.App;
using MediaStream;

namespace cymeNo.Tests;

[Collection("Microphone")]
public class MediaStreamTests
{
    [Fact]
    public void SoundStreamDeliversTheMicrophoneWavInChunksOfTheSizeInitAsks()
    {
        AndroidHost.Start();
        // 0.5 s of 8 kHz 16-bit mono, a ramp so that every sample differs: five 100 ms chunks of 1600 bytes.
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
        File.Delete(wav);

        Assert.All(chunks, c => Assert.Equal(1600, c.Length));
        Assert.Equal(pcm, chunks.SelectMany(c => c).ToArray());
    }
}
