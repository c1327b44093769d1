/*
 * Shows a teacher's missions and lets the teacher view each mission's user videos, create a
 * mission or close one early. Shell navigation passes four view models in by query parameter.
 * Setting MVM also makes it the page's binding context. Selecting a mission loads its videos
 * through UVVM. The create button loads the teacher's classes first, then navigates. The close
 * button asks for confirmation, then calls the mission service.
 */
using cymeNo.ViewModels;

namespace cymeNo.Views;
[QueryProperty(nameof(MVM), "MainViewModel")]
[QueryProperty(nameof(UVVM), "UserVideoViewModel")]
[QueryProperty(nameof(CVM), "ClassesViewModel")]
[QueryProperty(nameof(UVM), "UserViewModel")]
public partial class TeacherMissionsPage : ContentPage
{
    UserViewModel user;
    public UserViewModel UVM
    {
        get => user;
        set
        {
            user = value;

            OnPropertyChanged(nameof(UVM));
        }
    }
    //MainViewModel
    public MainViewModel mainViewModel;
    public MainViewModel MVM
    {
        get => mainViewModel;
        set
        {
            mainViewModel = value;

            OnPropertyChanged(nameof(mainViewModel));
            // XAML bindings resolve against the main view model, so they refresh each time
            // navigation assigns MVM.
            BindingContext = mainViewModel;
        }
    }
    //UserVideoViewModel
    UserVideoViewModel userVideoViewModel;
    public UserVideoViewModel UVVM
    {
        get => userVideoViewModel;
        set
        {
            userVideoViewModel = value;

            OnPropertyChanged(nameof(UVVM));
        }
    }
    ClassesViewModel classesViewModel;
    public ClassesViewModel CVM
    {
        get => classesViewModel;
        set
        {
            classesViewModel = value;

            OnPropertyChanged(nameof(CVM));
        }
    }
    public TeacherMissionsPage()
	{
		InitializeComponent();

    }

    private void listViewTeacherMissions_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // UVVM is only set through its query parameter; without it the handler does nothing.
      if(userVideoViewModel==null)
      {
          return;
      }
        // A cleared selection empties the shown videos, so videos of the previously selected
        // mission do not stay on screen.
        if (mainViewModel.SelectedTeacherMission == null)
        {
            if (userVideoViewModel.userVideos != null)
            {
                userVideoViewModel.userVideos.Clear();
            }
            
            return;
        }
        userVideoViewModel.LoadUserVideosByMission(mainViewModel.SelectedTeacherMission.Id);

    }

    private  async void toolBarCreateMission_Clicked(object sender, EventArgs e)
    {
      // Classes are fetched before navigating so the create page gets an already filled view
      // model; this needs UVM to hold a local user.
      await  classesViewModel.GetClassesByTeacher(user.localUser.Id);
        var parameters = new Dictionary<string, object>
        {
            { "ClassesViewModel", classesViewModel }  // 传递数据
        };
        await Shell.Current.GoToAsync("createMissionPage", true, parameters);
    }

    private async void toolBarCloseMission_Clicked(object sender, EventArgs e)
    {
        if (mainViewModel == null)
        {
            return;
        }
        // With no missions listed there is nothing to close, so it returns without any alert.
        if(mainViewModel.TeacherMissions==null||mainViewModel.TeacherMissions.Count==0)
        {
            return;
        }
        if (mainViewModel.SelectedTeacherMission==null)
        {
            await DisplayAlert("提醒", "请选择任务", "确定");
            return;
        }
        var isOk=await DisplayAlert("提醒！", "确认提前结束《" + mainViewModel.SelectedTeacherMission.Name + "》任务？",
            "确认","取消");
        if (isOk)
        {
            // A non-null result from CloseMission is the only sign of success.
            bool ok= await mainViewModel.missionService.CloseMission(mainViewModel.SelectedTeacherMission) != null;
            // A mission the server did not close stays in the list.
            if (ok)
                mainViewModel.TeacherMissions.Remove(mainViewModel.SelectedTeacherMission);
        }
    }
}
