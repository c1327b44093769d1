/*
 * Shows a user's joined classes: the constructor wraps the given user view model in a
 * JoinClassViewModel, loads that user's joined classes and binds the page to it.
 */
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class JoinClassPage : ContentPage
{
	public JoinClassViewModel joinClassViewModel { get; set; }
	public UserViewModel userViewModel { get; set; }

    public JoinClassPage(UserViewModel u)
	{
		InitializeComponent();

        userViewModel = u;

        joinClassViewModel = new JoinClassViewModel(userViewModel);
        joinClassViewModel.GetJoinClassesByUser();

        // The page's bindings resolve against the join-class view model, not the user view model.
        BindingContext = joinClassViewModel;
    }

    private void listViewJoinClass_ItemTapped(object sender, ItemTappedEventArgs e)
    {

    }
}
