/*
 * Page listing one user's videos. The constructor binds a new UserVideoViewModel to the given
 * UserViewModel and starts loading videos for the local user's Id. Each time the page appears, a
 * logged-in non-teacher with no VIP days left sees an expiry tip. Tapping a thumbnail zooms in a
 * preview grid, and tapping the preview zooms it out.
 */
using cymeNo.Models;
using cymeNo.ViewModels;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;

namespace cymeNo.Views;

public partial class UserVideoPage : ContentPage
{
	UserVideoViewModel viewModel = null;
	UserViewModel userViewModel;
	
	public UserVideoPage(UserViewModel u)
	{
		InitializeComponent();
		
		userViewModel = u;

		viewModel = new UserVideoViewModel();
		viewModel.user = u;
		BindingContext = viewModel;

		Unloaded += UserVideo_Unloaded;
		Appearing += UserVideoPage_Appearing;

		viewModel.LoadUserVideos(userViewModel.localUser.Id);

		// Only teachers keep the add button (teacherPickVideoPage).
		if (userViewModel.localUser != null && userViewModel.localUser.IsTeacher == false)
		{
			ToolbarItems.Remove(toolBarAdd);
		}

	}
	private void UserVideoPage_Appearing(object sender, EventArgs e)
	{
		if (userViewModel != null && userViewModel.localUser != null && userViewModel.isLogin)
		{
			if (userViewModel.localUser.IsTeacher == false)
			{
				if (userViewModel.localUser.VipValidDays <= 0)
				{
					// Days since VipTime, rounded up: 2.3 elapsed days shows as 3.
					TimeSpan ts = DateTime.Now - userViewModel.localUser.VipTime;
					viewModel.sTip = "VIP期限失效 (" + Math.Ceiling(ts.TotalDays).ToString() + "天)，请在失效后30天内保存云端视频到本地，以免视频丢失。";

				}
				else
				{
					// Clears any earlier tip once VIP days are positive again.
					viewModel.sTip = "";
				}
			}
		}
	}
	private void UserVideo_Unloaded(object sender, EventArgs e)
	{
	}

	private void TapGes_Tapped(object sender, TappedEventArgs e)
	{
		var image = sender as Image;
		if (image != null)
		{
			imgVideoSnap.Source = image.Source;
			gridMediaElement.IsVisible = true;
			// Starting from zero makes the 200 ms animation grow the preview from nothing.
			gridMediaElement.Scale = 0;
			gridMediaElement.ScaleTo(1, 200);
		}
	}

	private async void imgVideoSnapTapGes_Tapped(object sender, TappedEventArgs e)
	{
		gridMediaElement.Scale = 1;
		await gridMediaElement.ScaleTo(0, 200);

		// Hidden only after the shrink finishes, so the collapse stays visible.
		gridMediaElement.IsVisible = false;
	}

	private void toolBarAdd_Clicked(object sender, EventArgs e)
	{
		// Both view models go to the target page as navigation parameters under these keys.
		Dictionary<string, object> para = new Dictionary<string, object>()
		{
			{"UserVideoViewModel", viewModel },
			{"UserViewModel", userViewModel }
		};
		Shell.Current.GoToAsync("teacherPickVideoPage", true, para);
	}
}
