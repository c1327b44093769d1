/*
 * Plays a demo video and, when navigation hands over a score, has its view model load the local
 * user's videos for that score.
 */
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.ViewModels;
using System.Numerics;

namespace cymeNo.Views;

[QueryProperty(nameof(SelectedScore), "SelectedScore")]
public partial class SelectUserVideoPage : ContentPage
{
    UserVideoViewModel? viewModel;
    Score selectedScore;
    public Score SelectedScore
    {
        get => selectedScore;
        // Setting the score reloads videos at once, so viewModel and userViewModel must already
        // exist; the constructor assigns both.
        set
        {
            selectedScore = value;
            OnPropertyChanged(nameof(SelectedScore));
            OnSelectedScore();
        }
    }
    void OnSelectedScore()
    {
        viewModel.LoadUserVideosByScore(selectedScore, userViewModel.localUser.Id);
    }

    UserViewModel userViewModel;
    public SelectUserVideoPage(UserViewModel u)
    {
        InitializeComponent();
        // The demo video is on the app's file server, wherever the settings point it.
        mediaElement.Source = FtpConstant.FileUrl + "/video/pipa.mp4";
        userViewModel = u;
        viewModel = new UserVideoViewModel();
        BindingContext = viewModel;
        Unloaded += UserVideo_Unloaded;
    }

    private void UserVideo_Unloaded(object sender, EventArgs e)
    {
        // Disconnecting the handler detaches the platform media player from this control when the
        // page leaves the visual tree.
        mediaElement.Handler?.DisconnectHandler();
    }

    private void TapGes_Tapped(object sender, TappedEventArgs e)
    {
    }


    private void imgBtnClose_Clicked(object sender, EventArgs e)
    {
        // Playback is stopped before the grid is hidden so the video does not keep playing out of
        // sight.
        mediaElement.Stop();
       gridMediaElement.IsVisible = false;
    }
}
