using System.Reflection;
using System.Xml.Serialization;
using Android.App;
using cymeNo.ViewModels;
using PitchDSP;
using static cymeNo.Tests.TestApp;

namespace cymeNo.Tests;

/// <summary>
/// The score engine on the seed scores the server stand-in serves, and the pitch detector on the
/// microphone stand-in.
/// </summary>
[Collection("Microphone")]
public class ScoreEngineTests
{
    static readonly string SeedScores = Path.Combine(CymenoServer.StandInServer.ProjectDir(), "seed", "files", "score");

    /// <summary>Puts the seed file in the cache folder, as a finished download leaves it, and loads it as the score pages do.</summary>
    static async Task<JPScoreViewModel> LoadSeed(string fileName)
    {
        AndroidHost.Start();
        string cached = FileSystem.Current.CacheDirectory + "/" + fileName;
        if (!File.Exists(cached))
            File.Copy(Path.Combine(SeedScores, fileName), cached);
        var jpView = new JPScoreViewModel(fileName, new XmlSerializer(typeof(MusicXmlSchema.ScorePartwise)));
        var loaded = new TaskCompletionSource<string>();
        jpView.ScoreLoaded += (s, e) => loaded.TrySetResult(e);
        jpView.LoadScore();
        Assert.Equal("", await loaded.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        return jpView;
    }

    [Theory]
    [InlineData("twinkle.musicxml", "小星星", 0, 4, 4, 100, 4, 14, 14)]
    [InlineData("ode_to_joy.musicxml", "欢乐颂", 1, 4, 4, 120, 5, 18, 18)]
    [InlineData("chords.musicxml", "和弦练习", 0, 4, 4, 80, 3, 18, 9)]
    [InlineData("repeat.musicxml", "反复练习", -1, 3, 4, 90, 4, 10, 10)]
    public async Task SeedScoreLoadsWithHeadMeasuresAndNotes(string fileName, string title, int fifths, int beats, int beatType, int tempo, int measures, int notes, int noteItems)
    {
        var jpView = await LoadSeed(fileName);

        Assert.Equal(title, jpView.scoreHeadInfo.scoreTitle);
        Assert.Equal(fifths, jpView.scoreHeadInfo.scoreKeyFifths);
        Assert.Equal(new List<int> { beats }, jpView.scoreHeadInfo.scoreBeats);
        Assert.Equal(new List<int> { beatType }, jpView.scoreHeadInfo.scoreBeatType);
        Assert.Equal(tempo, jpView.scoreHeadInfo.scoreTempo);
        Assert.Equal(measures, jpView.measureList.Count);
        Assert.Equal(notes, jpView.measureList.Sum(m => m.noteItems.Sum(n => n.notes.Count)));
        Assert.Equal(noteItems, jpView.measureList.Sum(m => m.noteItems.Count));
        Assert.NotNull(jpView.scoreGrid);
    }

    [Fact]
    public async Task ChordNotesStackOnTheirFirstNote()
    {
        var jpView = await LoadSeed("chords.musicxml");

        var first = jpView.measureList[0];
        Assert.Equal(new[] { 3, 3 }, first.noteItems.Select(n => n.notes.Count));
        Assert.Equal(3, first.hstars);
        Assert.Equal(new[] { "C4", "E4", "G4" }, first.noteItems[0].notes.Select(n => n.Pitch.Step + n.Pitch.Octave.ToString()));
        // Two half-note stacks (2 stars each) plus the measure's spacer star.
        Assert.Equal(5, first.stars);
        Assert.Equal(new[] { 1, 1, 1, 1, 2 }, jpView.measureList[2].noteItems.Select(n => n.notes.Count));
    }

    [Fact]
    public async Task RepeatMeasuresCarryTheirBarlines()
    {
        var jpView = await LoadSeed("repeat.musicxml");

        var repeats = jpView.measureList.Select(m => m.measure.Barline.Where(b => b.Repeat != null).Select(b => b.Repeat.Direction).ToList()).ToList();
        Assert.Equal(new[] { MusicXmlSchema.BackwardForward.Forward }, repeats[1]);
        Assert.Equal(new[] { MusicXmlSchema.BackwardForward.Backward }, repeats[2]);
        var firstEnding = jpView.measureList[2].measure.Barline.Select(b => b.Ending).Where(e => e != null && e.Number == "1").Select(e => e.Type);
        Assert.Equal(new[] { MusicXmlSchema.StartStopDiscontinue.Start, MusicXmlSchema.StartStopDiscontinue.Stop }, firstEnding);
        Assert.Equal(MusicXmlSchema.BarStyle.HeavyLight, jpView.measureList[1].measure.Barline[0].BarStyle.Value);
        Assert.Equal(MusicXmlSchema.BarlineLocation.Left, jpView.measureList[1].measure.Barline[0].Location);
        Assert.Equal(MusicXmlSchema.BarlineLocation.Right, jpView.measureList[2].measure.Barline[1].Location);
    }

    static string Note(string step, int duration, string type, string voice = "1", bool chord = false) =>
        "<note>" + (chord ? "<chord/>" : "") + $"<pitch><step>{step}</step><octave>4</octave></pitch><duration>{duration}</duration><voice>{voice}</voice>" + (type == null ? "" : $"<type>{type}</type>") + "</note>";

    /// <summary>Loads the cached score as the score pages do (LoadScore) and returns what ScoreLoaded said, and on which thread.</summary>
    static async Task<(JPScoreViewModel view, string loaded, bool onMain)> Load(string fileName, bool local = false)
    {
        var jpView = new JPScoreViewModel(fileName, new XmlSerializer(typeof(MusicXmlSchema.ScorePartwise)));
        var loaded = new TaskCompletionSource<(string, bool)>();
        jpView.ScoreLoaded += (s, e) => loaded.TrySetResult((e, MainThread.IsMainThread));
        if (local) jpView.LoadLocalScore(Path.Combine(FileSystem.Current.CacheDirectory, fileName));
        else jpView.LoadScore();
        var (said, onMain) = await loaded.Task.WaitAsync(TimeSpan.FromSeconds(20));
        return (jpView, said, onMain);
    }

    [Fact]
    public async Task ScoreLoad_ReadsADecimalTempo_LeavesOutVoiceTwoAndItsChords_AndReportsAFirstMeasureWithoutAttributes()
    {
        AndroidHost.TakeCrashes();
        // Voice 2 (after a backup) has a chord; only voice 1's note is laid out.
        var (jpView, said, _) = await Load(CachedScore(ScoreAttributes, "100.4",
            Note("C", 4, "whole") + "<backup><duration>4</duration></backup>" + Note("E", 4, "whole", "2") + Note("G", 4, "whole", "2", chord: true)));
        Assert.Equal("", said);
        Assert.Equal(100, jpView.scoreHeadInfo.scoreTempo);
        Assert.Equal(new[] { "C" }, jpView.measureList.Single().noteItems.Single().notes.Select(n => n.Pitch.Step.ToString()));

        // A first measure without attributes can't be laid out: the page is told, and nothing crashes.
        (_, said, _) = await Load(CachedScore(null, "90", Note("C", 4, "whole")));
        Assert.NotEqual("", said);
        Assert.Empty(AndroidHost.TakeCrashes());

        // A score opened from a local file is built and reported on the main thread too.
        (jpView, said, bool onMain) = await Load(CachedScore(ScoreAttributes, "90", Note("D", 4, "whole")), local: true);
        Assert.Equal(("", true), (said, onMain));
        Assert.Single(jpView.measureList);
    }

    /// <summary>An ICanvas that keeps the calls drawn on it.</summary>
    public class RecordingCanvas : DispatchProxy
    {
        public readonly List<(string Name, object[] Args)> Calls = new();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add((method.Name, args));
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }

        public static (ICanvas canvas, RecordingCanvas calls) Create()
        {
            var canvas = DispatchProxy.Create<ICanvas, RecordingCanvas>();
            return (canvas, (RecordingCanvas)(object)canvas);
        }
    }

    [Fact]
    public async Task Drawing_EndsADiscontinueEndingWithoutAHook_AndDrawsANoteThatHasNoType()
    {
        // 反复练习's last measure: ending 2 starts on its left and is discontinued on its right, a top line with no
        // closing hook (a 100 × 60 measure: the line at y 3.75, a hook would go down to 12 at x 98).
        var jpView = await LoadSeed("repeat.musicxml");
        var (canvas, calls) = RecordingCanvas.Create();
        await StartTests.OnMain(() => { jpView.measureList[3].gv.Drawable.Draw(canvas, new RectF(0, 0, 100, 60)); return Task.FromResult(0); });
        var lines = calls.Calls.Where(c => c.Name == "DrawLine").Select(c => string.Join(",", c.Args)).ToList();
        Assert.Contains("2,3.75,98,3.75", lines);
        Assert.DoesNotContain("98,3.75,98,12", lines);

        // A pitched note may leave out its type: it is drawn as its degree in one cell.
        (jpView, string said, _) = await Load(CachedScore(ScoreAttributes, "90", Note("C", 4, null)));
        Assert.Equal("", said);
        (canvas, calls) = RecordingCanvas.Create();
        await StartTests.OnMain(() => { jpView.measureList[0].noteItems[0].gvs[0].Drawable.Draw(canvas, new RectF(0, 0, 40, 60)); return Task.FromResult(0); });
        Assert.Contains(calls.Calls, c => c.Name == "DrawString" && (string)c.Args[0] == "1");
    }

    const int SampleRate = 24000;
    const int BufferMilliSeconds = 100;

    /// <summary>Plays a tone (0 Hz: silence) into the microphone stand-in and collects what each analyser reports.</summary>
    static List<ToneDetectedEventArg>[] Listen(double frequency, params double[] a4Freqs)
    {
        AndroidHost.Start();
        string wav = null;
        if (frequency > 0)
        {
            wav = Path.Combine(Path.GetTempPath(), $"cymeno-tone-{frequency}-{Guid.NewGuid():N}.wav");
            WriteToneWav(wav, frequency, 1.0);
        }
        Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", wav);
        var results = a4Freqs.Select(_ => new List<ToneDetectedEventArg>()).ToArray();
        var soundStream = new MediaStream.SoundStream();
        soundStream.Init(SampleRate, 16, 1, BufferMilliSeconds);
        for (int i = 0; i < a4Freqs.Length; i++)
        {
            var pitchAnalysis = new PitchAnalysis(SampleRate, 20, 5000, a4Freqs[i], BufferMilliSeconds);
            var list = results[i];
            pitchAnalysis.ToneDetected += (s, e) => { lock (list) list.Add(e); };
            soundStream.SoundDataDetected += (s, e) => pitchAnalysis.ProcessData(e.Data, e.DataDateTime);
        }
        soundStream.StartWaveIn();
        Thread.Sleep(900);
        soundStream.StopWaveIn();
        Thread.Sleep(150);
        Environment.SetEnvironmentVariable("CYMENO_MIC_WAV", null);
        if (wav != null) File.Delete(wav);
        return results.Select(l => { lock (l) return l.ToList(); }).ToArray();
    }

    static void WriteToneWav(string path, double frequency, double seconds)
    {
        int samples = (int)(SampleRate * seconds);
        using var w = new BinaryWriter(File.Create(path));
        w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(samples * 2);
        for (int i = 0; i < samples; i++)
            w.Write((short)(12000 * Math.Sin(2 * Math.PI * frequency * i / SampleRate)));
    }

    [Fact]
    public void ToneThroughMicrophoneGivesItsNoteAndCents()
    {
        var a = Listen(440, 440, 442);
        var at440 = a[0].Where(e => e.PitchFrequence > 0).ToList();
        Assert.True(at440.Count >= 3, $"{at440.Count} pitched blocks");
        Assert.All(at440, e =>
        {
            Assert.Equal(57, e.Note);
            Assert.InRange(e.Cents, -3, 3);
            Assert.InRange(e.PitchFrequence, 438, 442);
            Assert.Equal("A4", Notes.NoteOctaveString(e.Note));
        });
        Assert.True(at440[0].VolumeDB > 50);
        // The A4 reference moves the cents: 440 Hz is about 8 cents flat of A4 = 442 Hz.
        Assert.All(a[1].Where(e => e.PitchFrequence > 0), e => { Assert.Equal(57, e.Note); Assert.InRange(e.Cents, -10, -6); });

        var c = Listen(261.6, 440)[0].Where(e => e.PitchFrequence > 0).ToList();
        Assert.True(c.Count >= 3, $"{c.Count} pitched blocks");
        Assert.All(c, e => { Assert.Equal(48, e.Note); Assert.Equal(4, e.Octave); Assert.Equal("C", e.NoteString); });
    }

    [Fact]
    public void SilenceHasNoPitchedTone()
    {
        var events = Listen(0, 440)[0];
        Assert.NotEmpty(events);
        Assert.All(events, e => { Assert.Equal(-1, e.PitchFrequence); Assert.True(e.VolumeDB < 50); });
    }
}

/// <summary>CYMENO_MIC_WAV is one setting for the whole process: tests that set it run apart from all others.</summary>
[CollectionDefinition("Microphone", DisableParallelization = true)]
public class MicrophoneCollection { }
