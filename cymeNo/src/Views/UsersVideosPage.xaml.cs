/*
 * Shows a list of user videos, bound to a view model that the constructor creates or that a
 * navigation query parameter replaces. Passing a class item or a mission asks the current view
 * model to load videos filtered by that item's Id and sets the page title. Each load goes to
 * whichever view model is bound at that moment, so a view model passed later does not receive an
 * earlier load.
 */
using cymeNo.Models;
using cymeNo.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;

namespace cymeNo.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
[QueryProperty(nameof(UVVM), "UVVM")]
[QueryProperty(nameof(SelectedClassItem), "SelectedClassItem")]
[QueryProperty(nameof(SelectedMission), "SelectedMission")]
public partial class UsersVideosPage : ContentPage
{
    UserVideoViewModel? userVideoViewModel;
    UserVideoViewModel? uvvm;
    public UserVideoViewModel? UVVM
    {
        get => uvvm;
        set
        {
            // A null value or the same instance is ignored, so the binding is never cleared this
            // way.
            if (value is null || uvvm == value) return;
            uvvm = value;
            OnPropertyChanged();
            this.OnUVVMChanged();
        }
    }


    void OnUVVMChanged()
    {
        userVideoViewModel = uvvm;
        BindingContext = userVideoViewModel;
        this.Title = "任务视频";
    }

    Models.ClassItem? classitem;
    public Models.ClassItem? SelectedClassItem
    {
        get => classitem;
        set
        {
            if(value is null || classitem == value) return;
            classitem = value;
            OnPropertyChanged();
            OnClassItemChanged();

        }
    }

    void OnClassItemChanged()
    {
        // With no view model the item is still stored, but nothing loads and nothing retries the
        // load later.
        if(userVideoViewModel is null) return;
        userVideoViewModel!.LoadUserVideosByClass(SelectedClassItem!.Id);
        this.Title = "班级视频";
    }

    Models.Mission? mission;
    public Models.Mission? SelectedMission
    {
        get => mission;
        set
        {
            if(value is null || mission == value) return;
            mission = value;
            OnPropertyChanged();
            OnMissionChanged();

        }
    }
    void OnMissionChanged(){
        if(userVideoViewModel is null) return;
        userVideoViewModel!.LoadUserVideosByMission( SelectedMission!.Id );
        this.Title = "任务视频";

    }

    public UsersVideosPage()
    {
        InitializeComponent();


        userVideoViewModel = new UserVideoViewModel();
        // The item height is a third of the screen width in device-independent units: 1080 pixels
        // at density 3 gives 360, so each item is 120.
        userVideoViewModel.ItemHeight = DeviceDisplay.Current.MainDisplayInfo.Width/DeviceDisplay.Current.MainDisplayInfo.Density/3;
        BindingContext = userVideoViewModel;

    }



}
