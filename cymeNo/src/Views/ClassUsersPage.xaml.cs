/*
 * Shows a class's users in a collection view that is rebound whenever Shell query navigation sets
 * ClassesViewModel, and opens a user's records page when a user is selected. Tapping an image
 * grows a preview overlay from zero scale, and tapping the preview shrinks it and then hides it.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;
using Plugin.Maui.Audio;
using System.Collections.Generic;
using System.Linq;

namespace cymeNo.Views;

[QueryProperty(nameof(ClassesViewModel), "ClassesViewModel")]
public partial class ClassUsersPage : ContentPage
{
    UserViewModel? user;
    public ClassesViewModel ClassesViewModel
    {
        get => classesViewModel;
        set
        {
            classesViewModel = value;
            OnPropertyChanged();
            // The rebinding runs after the change notification, so assigning the query property is
            // what refreshes cvClassUsers.
            OnClassesVeiwModelChanged();
        }
    }
    ClassesViewModel? classesViewModel;
    JoinClassViewModel? joinClassViewModel;
    public ClassUsersPage(UserViewModel u)
    {
        InitializeComponent();
        user = u;
    }

    public void OnClassesVeiwModelChanged()
    {
        // The binding is assigned before the null checks, so a null view model clears the list's
        // binding context.
        cvClassUsers.BindingContext = ClassesViewModel;
        if (ClassesViewModel == null)
            return;
        if (ClassesViewModel.user == null)
            return;
        if (ClassesViewModel.user.localUser == null)
            return;
        if (!ClassesViewModel.user.localUser.IsTeacher)
            return;

        if (ClassesViewModel.ClassItems != null)
        {
            var fstClassItem =classesViewModel.selectedClassItem;
        }
    }

    private void cvClassUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var user = e.CurrentSelection.FirstOrDefault() as User;
        if (user != null)
        {
            Dictionary<string, object> paramDic=new Dictionary<string, object>();
            paramDic.Add("UserItem", user);
            Shell.Current.GoToAsync($"userRecordsPage",true, paramDic);
            // Clearing the selection lets the same user be tapped again and raise
            // SelectionChanged.
            cvClassUsers.SelectedItem = null;
        }
    }

    private void imageTapGes_Tapped(object sender, TappedEventArgs e)
    {
        var img = sender as Image;
        if(img!=null)
        {
            imgPreview.Source = img.Source;
            imgPreview.IsVisible= true;
            // Starting at zero makes every preview grow over 200 ms, even if an earlier preview is
            // still showing.
            imgPreview.Scale = 0;
            imgPreview.ScaleTo(1, 200);
        }
    }

    private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
    {
        // Setting full scale first means the shrink always starts from full size, even if the grow
        // animation was cut short.
        imgPreview.Scale = 1;
        // Hidden once the shrink animation has been seen.
        await imgPreview.ScaleTo(0, 200);
        imgPreview.IsVisible = false;
    }
}
