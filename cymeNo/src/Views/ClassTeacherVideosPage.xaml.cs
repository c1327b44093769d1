/*
 * Receives a class item and a user view model as Shell query parameters and passes both to a view
 * model created in the constructor. When the user arrives, the add button is removed for
 * non-teachers and the teacher flag is forwarded. When the class arrives, the view model stores it
 * and loads videos by the class id and teacher id. The add button opens the selection page with
 * this same view model.
 */
using cymeNo.Models;
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryProperty(nameof(SelectedClassItem), nameof(SelectedClassItem))]
[QueryProperty(nameof(UserView), nameof(UserView))]
public partial class ClassTeacherVideosPage : ContentPage
{
    ClassTeacherVideosViewModel teacherVideosViewModel;
    UserViewModel uvm;
    ClassItem classitem;

    public ClassTeacherVideosPage()
    {
        InitializeComponent();
        teacherVideosViewModel = new ClassTeacherVideosViewModel();
        BindingContext = teacherVideosViewModel;
    }

    public UserViewModel UserView
    {
        get
        {
            return uvm;
        }
        set
        {
            // A null value or the object already held is ignored, so the change handler runs only
            // for a new object.
            if (value == null)
                return;
            if (uvm == value)
                return;
            uvm = value;
            OnPropertyChanged(nameof(UserView));
            OnUserViewChanged();
        }
    }

    void OnUserViewChanged()
    {
        if (!UserView.localUser.IsTeacher)//不是老师
        {
            ToolbarItems.Remove(toolBarAdd);
        }
        teacherVideosViewModel.IsTeacher = UserView.localUser.IsTeacher;
    }
    public ClassItem SelectedClassItem
    {
        get
        {
            return classitem;
        }
        set
        {
            if (value == null)
                return;
            if (classitem == value)
                return;
            classitem = value;
            OnPropertyChanged(nameof(SelectedClassItem));
            OnClassItemChanged();
        }

    }


    void OnClassItemChanged()
    {
        if (teacherVideosViewModel == null)
            return;
        teacherVideosViewModel.SelectedClassItem = SelectedClassItem;
        teacherVideosViewModel.LoadClassTeacherVideos(SelectedClassItem.Id,SelectedClassItem.TeacherId);
    }

    private async void toolBarAdd_Clicked(object sender, EventArgs e)
    {
        if (teacherVideosViewModel == null)
            return;
        // The dictionary holds a reference to this page's view model, so the selection page works
        // on the same instance.
        var parameters = new Dictionary<string, object>
        {
            { "CTVViewModel", teacherVideosViewModel },
        };
        await Shell.Current.GoToAsync("selectTeacherVideoPage",true, parameters);//跳转至老师视频选择页  
    }

    private void toolBarDelete_Clicked(object sender, EventArgs e)
    {
       
    }

    private void TapGes_Tapped(object sender, TappedEventArgs e)
    {
    }
}
