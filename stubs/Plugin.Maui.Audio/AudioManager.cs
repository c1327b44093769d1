// Stand-in for Plugin.Maui.Audio (AudioManager.Current, IAudioPlayer). A plain player without sound: the clip's
// length comes from its WAV header, and the position runs with the clock while playing, so IsPlaying turns false
// once the clip has played to its end.
using System.Diagnostics;

namespace Plugin.Maui.Audio;

public interface IAudioPlayer
{
    /// <summary>Length of the clip in seconds.</summary>
    double Duration { get; }

    /// <summary>Position in seconds.</summary>
    double CurrentPosition { get; }

    bool IsPlaying { get; }

    void Play();

    void Pause();

    void Stop();
}

public class AudioManager
{
    public static AudioManager Current { get; } = new AudioManager();

    /// <summary>Reads the whole <paramref name="audioStream"/> (a WAV file) and returns a player for it.</summary>
    public IAudioPlayer CreatePlayer(Stream audioStream)
    {
        ArgumentNullException.ThrowIfNull(audioStream);
        using var copy = new MemoryStream();
        audioStream.CopyTo(copy);
        return new WavPlayer(WavSeconds(copy.ToArray()));
    }

    /// <summary>Seconds of sound in a RIFF/WAVE file: the 'data' chunk's size over the 'fmt ' chunk's byte rate.</summary>
    static double WavSeconds(byte[] wav)
    {
        if (wav.Length < 12 || !Tag(wav, 0, "RIFF") || !Tag(wav, 8, "WAVE"))
            throw new InvalidDataException("not a WAV (RIFF/WAVE) stream");
        uint byteRate = 0;
        for (int at = 12; at + 8 <= wav.Length;)
        {
            uint size = BitConverter.ToUInt32(wav, at + 4);
            if (Tag(wav, at, "fmt ") && at + 16 <= wav.Length) byteRate = BitConverter.ToUInt32(wav, at + 16);
            if (Tag(wav, at, "data"))
            {
                if (byteRate == 0) break;
                // A streaming writer may leave the size unset; then the data runs to the end of the stream.
                long bytes = Math.Min(size, (long)wav.Length - at - 8);
                return (double)bytes / byteRate;
            }
            at += 8 + (int)size + (int)(size & 1);
        }
        throw new InvalidDataException("WAV stream without a 'fmt ' chunk before its 'data' chunk");
    }

    static bool Tag(byte[] data, int at, string tag)
    {
        for (int i = 0; i < 4; i++)
            if (data[at + i] != tag[i]) return false;
        return true;
    }

    sealed class WavPlayer : IAudioPlayer
    {
        readonly Stopwatch clock = new();

        public WavPlayer(double duration) => Duration = duration;

        public double Duration { get; }

        public double CurrentPosition => Math.Min(clock.Elapsed.TotalSeconds, Duration);

        public bool IsPlaying => clock.IsRunning && clock.Elapsed.TotalSeconds < Duration;

        public void Play()
        {
            // Playing again after the end (or while playing) starts from the beginning.
            if (!clock.IsRunning && clock.Elapsed.TotalSeconds < Duration) clock.Start();
            else clock.Restart();
        }

        public void Pause() => clock.Stop();

        public void Stop() => clock.Reset();
    }
}
