/*
 * Shows the logged-in user's private scores and a tap-to-enlarge image preview. The constructor
 * and the "PrivateChange", "login" and "logout" messages route to Login or Logout. Login builds a
 * PrivateScoresViewModel for the local user's Id, then LoadPrivateScores fetches its score IDs and
 * binds a ScoresViewModel built from them. Logout only clears the binding.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using cymeNo.ViewModels;
using cymeNo.Services;

namespace cymeNo.Views;

public partial class PrivateScoresPage : ContentPage
{
    ScoresViewModel scoresViewModel;
    PrivateScoresViewModel privateScoresViewModel;
    UserViewModel userViewModel;
    public PrivateScoresPage(UserViewModel u)
    {
        InitializeComponent();

        userViewModel = u;
        // Loads here only if the user is already logged in; otherwise a later "login" message
        // starts the load.
        if (userViewModel != null && userViewModel.localUser != null && userViewModel.isLogin == true)
        {
            Login();
        }

        MessagingCenter.Subscribe<PrivateScoreService>(this, "PrivateChange", async (sender) =>
        {
            Login();
        });
        MessagingCenter.Subscribe<LoginPage>(this, "login", (sender) =>
        {
            Login();
        });

        MessagingCenter.Subscribe<SettingPage>(this, "logout", (sender) =>
        {
            Logout();
        });
    }

    private void Login()
    {
        if (userViewModel != null && userViewModel.localUser != null && userViewModel.isLogin == true)
        {
            // A fresh view model is built on every call, so each message reloads from scratch.
            privateScoresViewModel = new PrivateScoresViewModel(userViewModel.localUser.Id);
            LoadPrivateScores();
        }
    }

    private void Logout()
    {
        BindingContext = null;
    }
    /// <summary>
    /// Because this is async void, callers don't await it; the binding changes only if the ID list
    /// comes back non-null, otherwise the old one stays.
    /// </summary>
    public async void LoadPrivateScores()
    {
        if (userViewModel.localUser != null && privateScoresViewModel != null)
        {
            await privateScoresViewModel.LoadPrivateScoresID();
            if (privateScoresViewModel.privateScoresID != null)
            {
                scoresViewModel = new ScoresViewModel(privateScoresViewModel.privateScoresID);
                BindingContext = scoresViewModel;
            }
        }
    }

    private void imageTapGes_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is Image image)
        {
            imgPreview.Source = image.Source;
            imgPreview.IsVisible = true;
            // Starting from scale 0 makes the preview grow to full size over 200 ms.
            imgPreview.Scale = 0;
            imgPreview.ScaleTo(1, 200);
        }
    }

    private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
    {
        imgPreview.Scale = 1;
        // The preview is hidden only after the shrink finishes, so it stays visible while
        // animating.
        await imgPreview.ScaleTo(0, 200);
        imgPreview.IsVisible = false;
    }
}
