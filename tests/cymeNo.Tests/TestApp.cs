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

    /// <summary>A private member of a page or view model (controls of layouts built in code, page state).</summary>
    internal static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
}
