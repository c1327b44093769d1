using System.Reflection;

namespace cymeNo.Tests;

/// <summary>Waiting for and reading what the started app shows, shared by the tests that drive it.</summary>
static class TestApp
{
    /// <summary>Waits (off the main thread) until done, read on the app's main thread, holds.</summary>
    internal static Task Until(Func<bool> done, string what = "", int seconds = 10) =>
        Until(() => StartTests.OnMain(() => Task.FromResult(done())), what, seconds);

    internal static async Task Until(Func<Task<bool>> done, string what = "", int seconds = 10)
    {
        for (int i = 0; i < seconds * 20; i++)
        {
            if (await done()) return;
            await Task.Delay(50);
        }
        Assert.Fail($"not reached in {seconds} s: {what}");
    }

    /// <summary>
    /// A score of our own in the cache, as a download leaves it: one part with these measures, the first carrying
    /// the attributes given (none when null) and a direction sound with this tempo. Returns its file name.
    /// </summary>
    internal static string CachedScore(string attributes, string tempo, params string[] measures)
    {
        Android.App.AndroidHost.Start();
        string fileName = $"test-{Guid.NewGuid():N}.musicxml";
        var body = measures.Select((notes, i) => $"<measure number=\"{i + 1}\">" + (i == 0 ? attributes + $"<direction><sound tempo=\"{tempo}\"/></direction>" : "") + notes + "</measure>");
        File.WriteAllText(Path.Combine(FileSystem.Current.CacheDirectory, fileName),
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><score-partwise version=\"4.0\"><movement-title>测试</movement-title>" +
            "<part-list><score-part id=\"P1\"><part-name>钢琴</part-name></score-part></part-list><part id=\"P1\">" + string.Concat(body) + "</part></score-partwise>");
        return fileName;
    }

    /// <summary>Beats counted in quarters (divisions 1), C major, 4/4.</summary>
    internal const string ScoreAttributes = "<attributes><divisions>1</divisions><key><fifths>0</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time></attributes>";

    /// <summary>
    /// A score of ours in the cache: one 4/4 measure at 120 of C4 (a beat), a rest of a beat and a half and G4 (a beat
    /// and a half), its durations in beats (divisions 1), so the dotted beats are fractional.
    /// </summary>
    internal static Models.Score DottedScore()
    {
        static string Note(string pitch, string duration) =>
            $"<note>{pitch}<duration>{duration}</duration><voice>1</voice><type>quarter</type>" + (duration == "1.5" ? "<dot/>" : "") + "</note>";
        string fileName = CachedScore(ScoreAttributes, "120",
            Note("<pitch><step>C</step><octave>4</octave></pitch>", "1") + Note("<rest/>", "1.5") + Note("<pitch><step>G</step><octave>4</octave></pitch>", "1.5"));
        return new Models.Score { Id = "score-dotted", Title = "附点", FileName = fileName, ImageUrl = "" };
    }

    /// <summary>A private member of a page or view model (controls of layouts built in code, page state).</summary>
    internal static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
}
