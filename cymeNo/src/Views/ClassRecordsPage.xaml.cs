/*
 * Shows ranking records for one selected class, filtered by day, week, month or year. The
 * ClassesViewModel arrives as a navigation query property, and its setter loads the class users
 * into the page's own view model, then requests the day records. Four bordered tabs share a single
 * tap handler. Tapping a tab clears every tab's highlight, highlights the tapped one, reloads the
 * records for that period and sets the congratulation label to match.
 */
using AlohaKit.Animations;
using AlohaKit.Controls;
using Microsoft.Maui.Controls;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.ViewModels;
namespace cymeNo.Views;
/// <summary>
/// 班级记录页
/// </summary>
[QueryProperty(nameof(classesViewModel), "ClassesViewModel")]
public partial class ClassRecordsPage : ContentPage
{
    /// <summary>
    /// Created in the constructor and set as the binding context, so it exists before any property
    /// setter can call into it.
    /// </summary>
    ClassRecordsViewModel viewModel;
    DeviceOrientationService service;
    public ClassesViewModel classesViewModel
    {
        get { return _classesViewModel; }
        // Runs when navigation supplies the "ClassesViewModel" query value; assigning the same
        // object again reloads the data.
        set
        {
            _classesViewModel = value;
            OnPropertyChanged(nameof(classesViewModel));
            OnClassesVeiwModelChanged();
        }
    }
    private ClassesViewModel _classesViewModel;
    public ClassRecordsPage()
	{
		InitializeComponent();
        viewModel = new ClassRecordsViewModel();
        this.BindingContext = viewModel;
        // One recognizer serves all four borders. The handler tells them apart by the sender's
        // StyleId, which is expected to be "day", "week", "month" or "year".
        var tap = new TapGestureRecognizer();
        tap.NumberOfTapsRequired = 1;
        tap.Tapped += TapGestureRecognizer_Tapped;
        borderDay.GestureRecognizers.Add(tap);
        borderWeek.GestureRecognizers.Add(tap);
        borderMonth.GestureRecognizers.Add(tap);
        borderYear.GestureRecognizers.Add(tap);

        // The day tab starts highlighted to match the "day" request made when the class view model
        // arrives.
        borderDay.BackgroundColor = new Color(0, 151, 167);
        borderWeek.BackgroundColor = Colors.WhiteSmoke;
        borderMonth.BackgroundColor = Colors.WhiteSmoke;
        borderYear.BackgroundColor = Colors.WhiteSmoke;
    }

    private void TapGestureRecognizer_Tapped(object? sender, EventArgs e)
    {
        Border border = sender as Border;
        // As on navigation, with no class selected there is nothing to load.
        if (border == null || classesViewModel?.selectedClassItem == null)
        { return; }
        // If the StyleId matches none of the four periods, every tab is left unhighlighted and
        // nothing reloads.
        borderDay.BackgroundColor = Colors.WhiteSmoke;
        borderWeek.BackgroundColor = Colors.WhiteSmoke;
        borderMonth.BackgroundColor = Colors.WhiteSmoke;
        borderYear.BackgroundColor = Colors.WhiteSmoke;
        if (border.StyleId == "day")
        {
            borderDay.BackgroundColor = new Color(0, 151, 167);
            viewModel.GetClassUsersRecords(classesViewModel.selectedClassItem.Id,"day");
            labCon.Text = "🎉恭喜本日冠亚季军🎉";

        }
        else if(border.StyleId == "week")
        {
            borderWeek.BackgroundColor = new Color(0, 151, 167);
            viewModel.GetClassUsersRecords(classesViewModel.selectedClassItem.Id, "week");
            labCon.Text = "🎉恭喜本周冠亚季军🎉";

        }
        else if(border.StyleId == "month")
        {
            borderMonth.BackgroundColor = new Color(0, 151, 167);
            viewModel.GetClassUsersRecords(classesViewModel.selectedClassItem.Id, "month");
            labCon.Text = "🎉恭喜本月冠亚季军🎉";

        }
        else if(border.StyleId == "year")
        {
            borderYear.BackgroundColor = new Color(0, 151, 167);
            viewModel.GetClassUsersRecords(classesViewModel.selectedClassItem.Id, "year");
            labCon.Text = "🎉恭喜本年冠亚季军🎉";
        }



    }

    private void OnClassesVeiwModelChanged()
    {
        if (classesViewModel != null && classesViewModel.selectedClassItem != null)
        {
            // Records load only when the class has at least one user; otherwise the previously
            // shown data stays. Chart users are loaded before records are requested.
            if (classesViewModel.ClassUsers != null && classesViewModel.ClassUsers.Count>0)
            {
                viewModel.LoaddicChartUser(classesViewModel.ClassUsers);
                viewModel.GetClassUsersRecords(classesViewModel.selectedClassItem.Id, "day");
            }
        }
    }

    protected override void OnAppearing()
    {
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
