/*
 * Shows a class's missions. Shell passes a ClassesViewModel as a query parameter, and the page
 * uses it as its binding context. Each time the page appears, the mission list is swapped for a
 * tip when a logged-in non-teacher has no VIP days left.
 */
using System;
using System.Collections.Generic;
using cymeNo.Data;
using cymeNo.Models;
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryProperty(nameof(ClassesViewModel), nameof(ClassesViewModel))]
public partial class ClassMissionsPage : ContentPage
{
	ClassesViewModel classesViewModel;
	UserViewModel user;
	public ClassMissionsPage(UserViewModel u)
	{
		InitializeComponent();
		user = u;
		this.Appearing += ClassMissionsPage_Appearing;
	}

	private void ClassMissionsPage_Appearing(object sender, EventArgs e)
	{
		// Visibility is left unchanged for teachers, logged-out users or a missing user.
		if(user!=null && user.localUser!=null)
		{
			if (user.isLogin == true && user.localUser.IsTeacher == false)
			{
				if (user.localUser.VipValidDays <= 0)
				{
					labMissionTip.IsVisible = true;
					listView.IsVisible = false;
				}
				else
				{
					labMissionTip.IsVisible = false;
					listView.IsVisible = true;
				}
			}
		}
		
	}

	public ClassesViewModel ClassesViewModel
	{
		get => classesViewModel;
		// Shell calls this setter with the query parameter, so setting it also rebinds the page.
		set
		{
			classesViewModel = value;
			this.OnPropertyChanged();
			OnClassesViewModelChanged();
		}
	}
	public void OnClassesViewModelChanged()
	{
		BindingContext = ClassesViewModel;
	}

    private void ibtnCM_Clicked(object sender, EventArgs e)
    {
		// The key repeats the QueryProperty name so the target page can receive the same view
		// model.
		Dictionary<string, Object> missPar = new Dictionary<string, Object>
		{
			{ nameof(ClassesViewModel),classesViewModel},
		};
		Shell.Current.GoToAsync("createMissionPage", true, missPar);
    }

    private void toolBarCreateMission_Clicked(object sender, EventArgs e)
    {

    }

    private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        Shell.Current.GoToAsync("..", true);
    }
}
