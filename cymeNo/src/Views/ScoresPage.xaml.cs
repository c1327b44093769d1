/*
 * Lists scores through a ScoresViewModel bound as the page's context, loading them on first
 * appearance if none are loaded and filtering by title as the search text changes. Shell
 * navigation can pass a score through the SelectedScore query property, which flags the view model
 * for mission creation and shows the nav bar. Tapping an image shows it in a preview overlay that
 * scales in, and tapping the preview scales it out.
 */
using AlohaKit.Animations;
using AlohaKit.Animations.Behaviors;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using System;
using System.Text.Json;
using cymeNo.ViewModels;
using cymeNo.Models;
namespace cymeNo.Views
{
    [QueryProperty(nameof(SelectedScore), nameof(SelectedScore))]
    public partial class ScoresPage : ContentPage
    {
        public Score SelectedScore
        {
            get { return selectedScore; }
            // Each assignment, including one from navigation, raises change notification and then
            // runs OnSelectedScore, even when the value is null.
            set
            {
                selectedScore = value;
                OnPropertyChanged();
                OnSelectedScore();
            }
        }
        Score selectedScore;
        ScoresViewModel scoresViewModel;
        public ScoresPage()
        {
            InitializeComponent();
            searchBar.TextChanged += SearchBar_TextChanged;
            searchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;
            scoresViewModel = new ScoresViewModel();
            BindingContext = scoresViewModel;
            this.Appearing += ScoresPage_Appearing;
        }

        private void ScoresPage_Appearing(object sender, EventArgs e)
        {
            // Requests only when nothing is loaded, so returning to the page does not reload the
            // list.
            if (scoresViewModel.Scores == null || scoresViewModel.Scores.Count == 0)
            {
                scoresViewModel.RequestScores();
            }
        }

        void OnSelectedScore()
        {
            scoresViewModel.isForCreateMission = true;
            Shell.SetNavBarIsVisible(this, true);
        }

        void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            scoresViewModel.SearchTitle(e.NewTextValue);
        }

        private void imageTapGes_Tapped(object sender, TappedEventArgs e)
        {
            var image = sender as Image;
            if(image!=null)
            {
                imgPreview.Source = image.Source;

                imgPreview.IsVisible = true;
                // Starts at zero so each tap grows the preview from nothing over 200 ms.
                imgPreview.Scale = 0;
                imgPreview.ScaleTo(1, 200);
            }
        }

        private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
        {
            imgPreview.Scale = 1;
            // Hidden once the 200 ms shrink has been seen.
            await imgPreview.ScaleTo(0, 200);
            imgPreview.IsVisible = false;
        }
    }
}
