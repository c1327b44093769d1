/*
 * Forwards app lifecycle changes to other parts of the app as parameterless MessagingCenter
 * messages sent from the App instance.
 */
namespace cymeNo;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        return new Window(new AppShell());
    }

    //从后台切回前台
    protected override void OnResume()
    {
        base.OnResume();
        // Subscribers must listen for the exact strings "Resumed" and "Stoppped" with sender type
        // App, or they receive nothing.
        MessagingCenter.Send<App>(this, "Resumed");
    }

    //切到后台
    protected override void OnSleep()
    {
        base.OnSleep();
        MessagingCenter.Send<App>(this, "Stoppped");
    }
}
