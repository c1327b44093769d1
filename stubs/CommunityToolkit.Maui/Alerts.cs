// Stand-in for CommunityToolkit.Maui.Alerts (Snackbar, SnackbarOptions). There is no screen here: Show writes the
// message to the console and completes once the bar's duration has passed.
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Alerts;

public sealed class SnackbarOptions
{
    public Color BackgroundColor { get; set; }
    public Color TextColor { get; set; }
    public Color ActionButtonTextColor { get; set; }
    public double CornerRadius { get; set; }
    public Microsoft.Maui.Font Font { get; set; }
}

public sealed class Snackbar
{
    public string Text { get; private init; }
    public TimeSpan Duration { get; private init; }

    public static Snackbar Make(string message, Action action = null, string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions visualOptions = null)
        => new Snackbar { Text = message, Duration = duration ?? TimeSpan.FromSeconds(3) };

    public Task Show()
    {
        Console.WriteLine("Snackbar: " + Text);
        return Task.Delay(Duration);
    }
}
