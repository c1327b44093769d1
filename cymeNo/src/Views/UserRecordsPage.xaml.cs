/*
 * Shows a user's records for a week, month or year range. Setting UserItem through the navigation
 * query fills the name label, highlights the week border and loads week records through the view
 * model. The three range borders share one tap handler, which uses the tapped border's StyleId to
 * pick the range and the highlight. A segmented control switches between the multi chart and the
 * bar chart.
 */
using cymeNo.Models;
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryProperty(nameof(UserItem), nameof(UserItem))]
public partial class UserRecordsPage : ContentPage
{
    User user;
    UserRecordsViewModel viewModel;
    public User UserItem
    {
        get => user;
        set
        {
            user = value;
            OnPropertyChanged();
            OnUserChanged();
        }
    }
    public UserRecordsPage()
    {
        InitializeComponent();
        // Pixel width divided by density gives device-independent units; for example 1080 px at
        // density 3 gives 360, minus 30 is 330.
        segTab.WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 30;
        viewModel = new UserRecordsViewModel();
        BindingContext = viewModel;

        // One recognizer serves all three borders, so the handler tells them apart by sender.
        TapGestureRecognizer tap = new TapGestureRecognizer();
        tap.NumberOfTapsRequired = 1;
        tap.Tapped += TapGestureRecognizer_Tapped;
        borderWeek.GestureRecognizers.Add(tap);
        borderMonth.GestureRecognizers.Add(tap);
        borderYear.GestureRecognizers.Add(tap);
        borderWeek.BackgroundColor = new Color(0, 151, 167);
        borderMonth.BackgroundColor = Colors.WhiteSmoke;
        borderYear.BackgroundColor = Colors.WhiteSmoke;
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is not Border border)
            return;
        // All three are reset first so only the chosen border stays highlighted; a StyleId other
        // than Week, Month or Year leaves none highlighted and loads nothing.
        borderWeek.BackgroundColor = Colors.WhiteSmoke;
        borderMonth.BackgroundColor = Colors.WhiteSmoke;
        borderYear.BackgroundColor = Colors.WhiteSmoke;
        if (border.StyleId == "Week")
        {
            borderWeek.BackgroundColor = new Color(0, 151, 167);
            viewModel.GetUserRecords(user, "week");
        }
        else if (border.StyleId == "Month")
        {
            borderMonth.BackgroundColor = new Color(0, 151, 167);
            viewModel.GetUserRecords(user, "month");
        }
        else if (border.StyleId == "Year")
        {
            borderYear.BackgroundColor = new Color(0, 151, 167);
            viewModel.GetUserRecords(user, "year");
        }
    }
    private void OnUserChanged()
    {
        // A null user or empty Id keeps the previous name and records.
        if (user == null || user.Id == "")
            return;
        labUserName.Text = user.Name;
        // The week range is loaded, so the week button is the highlighted one.
        borderWeek.BackgroundColor = new Color(0, 151, 167);
        borderMonth.BackgroundColor = Colors.WhiteSmoke;
        borderYear.BackgroundColor = Colors.WhiteSmoke;
        viewModel.GetUserRecords(user, "week");
    }
    private void SegmentedControl_SelectedIndexChanged(object sender, AlohaKit.Controls.SelectedIndexEventArgs e)
    {
        // Index 0 shows the multi chart with its memo; any other index shows the bar chart with
        // its unit label.
        if (e.SelectedIndex == 0)
        {
            multiChart.IsVisible = true;
            barChart.IsVisible = false;
            horsMemo.IsVisible = true;
            labUnit.IsVisible = false;
        }
        else
        {
            barChart.IsVisible = true;
            multiChart.IsVisible = false;
            horsMemo.IsVisible = false;
            labUnit.IsVisible = true;
        }
    }
}
