/*
 * Page whose bindings come from a ClassTeacherVideosViewModel passed in as a navigation query
 * parameter; assigning it raises change notification and then makes it the BindingContext.
 */
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryProperty(nameof(CTVViewModel), nameof(CTVViewModel))]
public partial class SelectTeacherVideoPage : ContentPage
{
private ClassTeacherVideosViewModel ctvvm;

    public ClassTeacherVideosViewModel CTVViewModel
    {
        get => ctvvm;
        set
        {
            ctvvm = value;
            OnPropertyChanged(nameof(CTVViewModel));
            // Runs after the field is stored, because the BindingContext is read back through the
            // getter.
            OnClassTeacherVideosView();
        }
    }

    private void OnClassTeacherVideosView()
    {
        BindingContext = CTVViewModel;
    }

    public SelectTeacherVideoPage()
	{
		InitializeComponent();
	}

    private void TapGes_Tapped(object sender, TappedEventArgs e)
    {

    }
}
