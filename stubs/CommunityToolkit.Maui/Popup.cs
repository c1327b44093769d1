// Stand-in for CommunityToolkit.Maui's Popup (CommunityToolkit.Maui.Views.Popup and PopupExtensions.ShowPopupAsync).
// A popup really opens: ShowPopupAsync pushes a modal page holding the popup's Content on the page's
// navigation, and returns the result that Close passes once Close has popped that page.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LayoutAlignment = Microsoft.Maui.Primitives.LayoutAlignment;

namespace CommunityToolkit.Maui.Views;

[ContentProperty(nameof(Content))]
public class Popup : Element
{
    public View Content { get; set; }

    /// <summary>Width and height of the popup in device-independent units; 0 leaves that side to its content.</summary>
    public Size Size { get; set; }

    public Color Color { get; set; } = Colors.White;

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    public PopupAlignment VerticalOptions { get; set; } = LayoutAlignment.Center;

    TaskCompletionSource<object> result;
    ContentPage page;
    ContentView frame;
    INavigation navigation;
    Task pushing;

    internal async Task<object> ShowAsync(Page owner)
    {
        result = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        frame = new ContentView
        {
            Content = Content,
            BackgroundColor = Color,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = new LayoutOptions(Enum.Parse<Microsoft.Maui.Controls.LayoutAlignment>(VerticalOptions.Value.ToString()), false),
        };
        if (Size.Width > 0) frame.WidthRequest = Size.Width;
        if (Size.Height > 0) frame.HeightRequest = Size.Height;
        // A tap on the popup itself is taken here, so only a tap beside it reaches the outer grid.
        frame.GestureRecognizers.Add(new TapGestureRecognizer());
        var outside = new TapGestureRecognizer();
        outside.Tapped += (s, e) => { if (CanBeDismissedByTappingOutsideOfPopup) Close(); };
        var grid = new Grid { Children = { frame } };
        grid.GestureRecognizers.Add(outside);

        page = new PopupPage(this) { BackgroundColor = Color.FromRgba(0, 0, 0, 0.4), Content = grid };
        if (BindingContext != null) page.BindingContext = BindingContext;
        // On the window, as a dialog is: not a Shell navigation, so the page below gets no NavigatedTo when it closes.
        navigation = owner.Window?.Navigation ?? owner.Navigation;
        pushing = navigation.PushModalAsync(page, false);
        await pushing;
        return await result.Task;
    }

    /// <summary>Closes the popup: pops its page (after the push, if that is still running) and hands <paramref name="result"/> to ShowPopupAsync.</summary>
    public async void Close(object result = null)
    {
        var waiting = this.result;
        if (waiting == null || waiting.Task.IsCompleted) return;
        var shown = page;
        var shownFrame = frame;
        try
        {
            if (pushing != null) await pushing;
            if (navigation != null && navigation.ModalStack.Count > 0 && navigation.ModalStack[^1] == shown)
                await navigation.PopModalAsync(false);
        }
        catch (Exception e)
        {
            Console.WriteLine("Popup: " + e.Message);
        }
        finally
        {
            // The content goes back to the popup, so it can be shown again.
            if (shownFrame != null) shownFrame.Content = null;
            waiting.TrySetResult(result);
        }
    }

    sealed class PopupPage : ContentPage
    {
        readonly Popup popup;

        public PopupPage(Popup popup) => this.popup = popup;

        protected override bool OnBackButtonPressed()
        {
            if (popup.CanBeDismissedByTappingOutsideOfPopup) popup.Close();
            return true;
        }
    }
}

/// <summary>
/// Where the popup sits. The app's files assign both Microsoft.Maui.Primitives.LayoutAlignment and (through the
/// global using of Microsoft.Maui.Controls) Microsoft.Maui.Controls.LayoutAlignment; both convert, by name.
/// </summary>
public readonly struct PopupAlignment
{
    public PopupAlignment(LayoutAlignment value) => Value = value;

    public LayoutAlignment Value { get; }

    public static implicit operator PopupAlignment(LayoutAlignment value) => new(value);

    public static implicit operator PopupAlignment(Microsoft.Maui.Controls.LayoutAlignment value) => new(Enum.Parse<LayoutAlignment>(value.ToString()));
}

public static class PopupExtensions
{
    /// <summary>Shows <paramref name="popup"/> over <paramref name="page"/> and returns the result given to <see cref="Popup.Close"/>.</summary>
    public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.ShowAsync(page);
}
