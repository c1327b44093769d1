/*
 * Hosts a tuner dial that switches between a landscape and a portrait layout as the screen
 * orientation changes. Both layouts are created once and kept in fields. The
 * MainDisplayInfoChanged handler only reassigns Content, and ResetNote sends each reading to
 * whichever layout Content currently holds.
 */
using Microsoft.Maui.Devices;

namespace myTuner.Controls;

public partial class TunerClockView : ContentView
{
    TunerClockViewLandscape landscapeView;
    TunerClockViewPortrait portraitView;

    public TunerClockView()
	{
		InitializeComponent();

        //在程序一开始就创建两个View，而不是点击按钮时再创建，这是避免出现卡顿的关键
        landscapeView = new TunerClockViewLandscape();
        portraitView = new TunerClockViewPortrait();

        DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
        // At startup, any orientation other than Portrait, including an unknown one, selects the
        // landscape layout.
        if(DeviceDisplay.Current.MainDisplayInfo.Orientation != DisplayOrientation.Portrait)
        {
            this.Content = landscapeView;
        }
        else
        {
            this.Content = portraitView;
        }
    }

    private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            if(this.Content != landscapeView)
            {
                this.Content = landscapeView;
            }
        }
        else if(e.DisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            if (this.Content != portraitView)
            {
                this.Content = portraitView;
            }
        }
        else
        {
            // Orientations that are neither landscape nor portrait fall back to the portrait
            // layout here.
            if (this.Content != portraitView)
            {
                this.Content = portraitView;
            }
        }
    }

    public void ResetNote(double getfreq, string note, double notefreq, int cents, string dnote, string unote)
    {
        // Only the visible layout is updated, so after a rotation the newly shown layout displays
        // its previous reading until the next call.
        if(this.Content == landscapeView)
        {
            landscapeView.ResetNote(getfreq,note, notefreq, cents, dnote, unote);
        }
        else
        {
            portraitView.ResetNote(getfreq,note, notefreq, cents, dnote, unote);
        }
    }
}
