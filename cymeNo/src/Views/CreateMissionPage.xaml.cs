/*
 * Form page for setting up a practice mission. The constructor fills a CreateMissionViewModel with
 * defaults and binds to it; the class list, the chosen score and the teacher video arrive as Shell
 * query properties when other pages navigate here or back. Choosing a score clears the video and
 * measure choices, then loads the score through JPScoreViewModel. When loading ends, the score
 * grid is shown, each measure gets a tap handler that toggles it for practice, and the tempo is
 * copied into Speed. Picking a class loads that class's members.
 */
using System.Xml.Serialization;
using cymeNo.Models;
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryProperty(nameof(ClassesViewModel), "ClassesViewModel")]
[QueryProperty(nameof(SelectedScore), "SelectedScore")]
[QueryProperty(nameof(SelectedUserVideo), "SelectedUserVideo")]
public partial class CreateMissionPage : ContentPage
{
    // 选中小节的背景色，须与 CreateMissionViewModel 判断选中小节所用的颜色相同
    private static Color measureBorderColor = Colors.LightSkyBlue.WithAlpha(0.2f);
    /// <summary>
    /// Fully transparent black, the state a measure returns to when it is tapped a second time.
    /// </summary>
    private static Color measureNormalColor = Colors.Black.WithAlpha(0);

    CreateMissionViewModel viewModel;
    XmlSerializer serializer;
    /// <summary>
    /// The score load started most recently; a finished load from any other JPScoreViewModel is
    /// ignored.
    /// </summary>
    JPScoreViewModel loadingView;

    ClassesViewModel classesViewModel;
    public ClassesViewModel ClassesViewModel
    {
        get => classesViewModel;
        set
        {
            // Ignores null and the instance already held, so coming back from another page does
            // not copy the list again.
            if (value == null || value == classesViewModel)
                return;
            classesViewModel = value;
            viewModel.ClassItems = classesViewModel.ClassItems;
            // Raised by hand so that bindings on ClassItems pick up the new list.
            viewModel.OnPropertyChanged(nameof(viewModel.ClassItems));
        }
    }

    public Score SelectedScore
    {
        get => viewModel.SelectedScore;
        set
        {
            // 返回本页时可能再次带回同一琴谱，只在琴谱变化时重新加载
            if (value == null || value == viewModel.SelectedScore)
                return;
            viewModel.SelectedScore = value;
            OnSelectedScoreChanged();
        }
    }

    public UserVideo SelectedUserVideo
    {
        get => viewModel.SelectedUserVideo;
        set
        {
            // A null from navigation keeps the current video; only OnSelectedScoreChanged clears
            // it.
            if (value == null)
                return;
            viewModel.SelectedUserVideo = value;
        }
    }

    public CreateMissionPage(UserViewModel u, XmlSerializer xmlSerializer)
    {
        InitializeComponent();
        serializer = xmlSerializer;
        viewModel = new CreateMissionViewModel();
        viewModel.localUser = u.localUser;
        viewModel.StartDate = DateTime.Today;
        // The defaults run from now, cut to the minute, to the same time seven days later: opened
        // at 14:37:52, the mission starts at 14:37 today and ends at 14:37 a week later.
        viewModel.StartTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
        viewModel.EndDate = DateTime.Today.AddDays(7);
        viewModel.EndTime = viewModel.StartTime;
        viewModel.PracticeTimes = 1;
        BindingContext = viewModel;
    }

    private async void pickerClass_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (pickerClass.SelectedItem is ClassItem classItem)
        {
            // Only a ClassItem selection loads members; a cleared picker leaves the member list as
            // it was.
            await viewModel.LoadClassUsers(classItem.Id);
        }
    }

    private void btnSelectScore_Clicked(object sender, EventArgs e)
    {
        // 曲库页收到 SelectedScore 后转为选择模式，点选的琴谱以 SelectedScore 带回本页
        Dictionary<string, object> ddic = new() { { "SelectedScore", null } };
        Shell.Current.GoToAsync("scoresPage", true, ddic);
    }

    private void btnSelectVideo_Clicked(object sender, EventArgs e)
    {
        if (viewModel.SelectedScore == null)
        {
            // The video list is looked up for one score, so a score must be chosen first; that
            // score is passed on as SelectedScore.
            viewModel.Tips = "请选择琴谱";
            return;
        }
        Dictionary<string, object> ddic = new() { { "SelectedScore", viewModel.SelectedScore } };
        Shell.Current.GoToAsync("selectUserVideoPage", true, ddic);
    }

    private void OnSelectedScoreChanged()
    {
        // 示范视频和小节选择都属于原来的琴谱
        viewModel.SelectedUserVideo = null;
        viewModel.JPViewModel = null;
        // Clearing the grid also removes acInd, so it is added back before being shown as the
        // loading indicator.
        gridScore.Children.Clear();
        gridScore.Add(acInd);
        acInd.IsRunning = true;
        acInd.IsVisible = true;

        loadingView = new JPScoreViewModel(viewModel.SelectedScore.FileName, serializer);
        loadingView.ScoreLoaded += JpView_ScoreLoaded;
        loadingView.LoadScore();
    }

    private void JpView_ScoreLoaded(object sender, string e)
    {
        // Posted to the main thread because everything below works on the UI.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            JPScoreViewModel jpView = sender as JPScoreViewModel;
            // 加载期间又换了琴谱
            if (jpView != loadingView)
                return;
            acInd.IsRunning = false;
            acInd.IsVisible = false;
            // An empty message means success; any other text is shown as an error, and the grid is
            // left holding only the stopped indicator.
            if (e != "")
            {
                await DisplayAlert("错误", e, "OK");
                return;
            }
            gridScore.Add(jpView.scoreGrid);
            // 点击小节选中或取消练习小节，选中的小节上写明当时的练习次数
            foreach (var measure in jpView.measureList)
            {
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += (s, a) =>
                {
                    // Selection is read back from the border colour. A first tap sets the blue
                    // tint and writes the current PracticeTimes, for example "3"; a second tap
                    // makes the border transparent again and clears the label.
                    bool selected = !measure.border.BackgroundColor.Equals(measureBorderColor);
                    measure.border.BackgroundColor = selected ? measureBorderColor : measureNormalColor;
                    measure.labMeasure.Text = selected ? viewModel.PracticeTimes.ToString() : "";
                };
                measure.border.GestureRecognizers.Add(tap);
            }
            viewModel.Speed = jpView.scoreHeadInfo.scoreTempo;
            // Set last, after every measure has its handler, so the view model only sees a fully
            // wired score.
            viewModel.JPViewModel = jpView;
        });
    }
}
