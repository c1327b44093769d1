// The start (stand-in for tapping the app icon on an Android phone): Android creates the class the
// manifest names as [Application] and then the MainLauncher activity, on the main thread
// (AndroidHost.Launch). Prints the shell's tabs and the page shown, then each page, modal page or
// popup shown after, and keeps the main loop running until stdin closes.
using System.Reflection;
using Android.App;
using Android.Runtime;

var app = Assembly.Load("cymeNo");
var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
var window = AndroidHost.Launch(() => (MauiApplication)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer));

await MainThread.InvokeOnMainThreadAsync(() =>
{
    if (window.Page is Shell shell)
    {
        Console.WriteLine("tabs: " + string.Join(" | ", shell.Items.SelectMany(item => item.Items).Select(tab => tab.Title)));
        // The page the shell shows, under any modal page (Shell.CurrentPage would give the top modal page).
        Page Shown()
        {
            var tab = shell.CurrentItem?.CurrentItem;
            return tab?.Stack.Count > 1 ? tab.Stack[^1] : ((IShellContentController)tab?.CurrentItem)?.Page;
        }
        Console.WriteLine("page: " + Describe(Shown()));
        shell.Navigated += (s, e) => Console.WriteLine("page: " + Describe(Shown()));
    }
    else
        Console.WriteLine("page: " + Describe(window.Page));
    foreach (var modal in window.Navigation.ModalStack)
        Console.WriteLine("modal: " + Describe(modal));
    Application.Current.ModalPushed += (s, e) => Console.WriteLine("modal: " + Describe(e.Modal));
    Application.Current.ModalPopped += (s, e) => Console.WriteLine("modal closed: " + Describe(e.Modal));
});

while (Console.In.ReadLine() != null) { }

// A page as a person sees it: its type and title, and the first texts on it.
static string Describe(Page page)
{
    if (page == null)
        return "(none)";
    var texts = ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<Label>()
        .Select(label => label.Text).Where(text => !string.IsNullOrWhiteSpace(text)).Take(3);
    return $"{page.GetType().Name} \"{page.Title}\" {string.Join(" / ", texts)}".TrimEnd();
}
