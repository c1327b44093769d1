/*
 * Shows the installed version and, once a navigation query sets CurVersion, either that version's
 * details with an update link or an up-to-date message. Tapping the update label opens the store
 * link or an upgrade popup for a file path.
 */
using cymeNo.Models;
using CommunityToolkit.Maui.Views;
using cymeNo.Controls;
namespace cymeNo.Views;

[QueryProperty("CurVersion", "CurVersion")]
public partial class VersionPage : ContentPage
{
	private VersionItem? curversion;

	public VersionItem? CurVersion
	{
		get => curversion;
		set
		{
			curversion = value;
			OnPropertyChanged(nameof(CurVersion));
			OnCurVersionChanged();
		}
	}
	public void OnCurVersionChanged()
	{
		if (CurVersion is not null)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Any difference from the installed version string counts as an update, whichever
				// is newer.
				if (CurVersion.Version != AppInfo.Version.ToString())
				{
					labCurVersion.Text = "Ver: " + CurVersion.Version.ToString();
					// The two-character escape pair is replaced first, so its trailing \n escape
					// isn't turned into a lone line break.
					labCurVerDes.Text = CurVersion.Description.Replace("\\r\\n", "\r\n").Replace("\\n", "\n");
					labCurVerPubTime.Text = CurVersion.PublishTime.ToString("yyyy年MM月dd日");
					labCurVerPubTime.IsVisible = true;
					labCurVerDes.IsVisible = true;
					labPubTime.IsVisible = true;
					labPubDes.IsVisible = true;
					labUpdate.IsVisible = true;
				}
				else
				{
					labCurVersion.Text = "已是最新版本";
					labCurVerPubTime.IsVisible = false;
					labCurVerDes.IsVisible = false;
					labPubTime.IsVisible = false;
					labPubDes.IsVisible = false;
					labUpdate.IsVisible = false;
				}
			});
		}
	}
	public VersionPage()
	{
		InitializeComponent();
		labAppVersion.Text = "Ver: " + AppInfo.VersionString;
		var tapGestureRecognizer = new TapGestureRecognizer();
		tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
		labUpdate.GestureRecognizers.Add(tapGestureRecognizer);
	}

	private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
	{
		// A null or empty file path falls back to opening the store link.
		if (CurVersion.FilePath == null || CurVersion.FilePath == "")
		{
			Launcher.OpenAsync(CurVersion.StorePath);
		}
		else
		{
			var popup = new UpgradePopup(CurVersion.FilePath);
			// Converts pixels to device-independent units and takes 90%: for example, 1080 px at
			// density 3 gives 324.
			popup.Size = new Microsoft.Maui.Graphics.Size(
				DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * 0.9, 100);
			popup.CanBeDismissedByTappingOutsideOfPopup = false;
			this.ShowPopupAsync(popup);
		}

	}

}
