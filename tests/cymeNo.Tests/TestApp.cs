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
    /// A score of ours in the cache, as a download leaves it: one 4/4 measure at 120 of C4 (a beat), a rest of a beat
    /// and a half and G4 (a beat and a half), its durations in beats (divisions 1), so the dotted beats are fractional.
    /// </summary>
    internal static Models.Score DottedScore()
    {
        Android.App.AndroidHost.Start();
        static string Note(string pitch, string duration, string type) =>
            $"<note>{pitch}<duration>{duration}</duration><voice>1</voice><type>{type}</type>" + (duration == "1.5" ? "<dot/>" : "") + "</note>";
        File.WriteAllText(Path.Combine(FileSystem.Current.CacheDirectory, "dotted.musicxml"),
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><score-partwise version=\"4.0\"><movement-title>附点</movement-title>" +
            "<part-list><score-part id=\"P1\"><part-name>钢琴</part-name></score-part></part-list><part id=\"P1\"><measure number=\"1\">" +
            "<attributes><divisions>1</divisions><key><fifths>0</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time></attributes>" +
            "<direction><sound tempo=\"120\"/></direction>" +
            Note("<pitch><step>C</step><octave>4</octave></pitch>", "1", "quarter") + Note("<rest/>", "1.5", "quarter") +
            Note("<pitch><step>G</step><octave>4</octave></pitch>", "1.5", "quarter") + "</measure></part></score-partwise>");
        return new Models.Score { Id = "score-dotted", Title = "附点", FileName = "dotted.musicxml", ImageUrl = "" };
    }

    /// <summary>A private member of a page or view model (controls of layouts built in code, page state).</summary>
    internal static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
}
