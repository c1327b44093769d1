/*
 * Shows the join requests of the class chosen on an earlier page and lets the user agree to or
 * reject one. Navigation fills ClassesViewModel, whose setter builds a JoinClassViewModel that
 * loads the requests for the selected class, and binds the list to it. Tapping a request enables
 * only the buttons that would change its status. Each button sends the changed request through the
 * view model's service, then reassigns the selected class.
 */
using cymeNo.Models;
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryProperty(nameof(ClassesViewModel), nameof(ClassesViewModel))]
public partial class ReviewJoinClassPage : ContentPage
{
	JoinClassViewModel? joinClassViewModel;
    ClassesViewModel? classesViewModel;

    /// <summary>
    /// Filled from the navigation query parameter of the same name; every assignment, null
    /// included, notifies bindings and reruns the load.
    /// </summary>
    public ClassesViewModel? ClassesViewModel
    {
        get => classesViewModel;
        set
        {
            classesViewModel = value;
            OnPropertyChanged(nameof(ClassesViewModel));
            OnClassesVeiwModelChanged();
        }
    }

    public ReviewJoinClassPage()
	{
		InitializeComponent();
	}

    public void OnClassesVeiwModelChanged()
    {
        // With no view model, the grid and list are left as they were.
        if (classesViewModel is null)
        {
            return;
        }
        gridJoinClass.IsVisible = true;
        // A new view model is made on each assignment, so the list shows only requests of the
        // class selected at that moment.
        joinClassViewModel = new JoinClassViewModel(ClassesViewModel.user);
        joinClassViewModel.GetJoinClassesByClass(ClassesViewModel.selectedClassItem.Id);
        listViewJoinClass.BindingContext = joinClassViewModel;
    }

    private void listViewJoinClass_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        // Both buttons start disabled, so a tapped item that is not a JoinClassItem, or has any
        // other status, leaves neither usable. A pending item enables both, an agreed one only
        // Reject, and a rejected one only Agree.
        btnAgree.IsEnabled = false;
        btnReject.IsEnabled = false;

        if (e.Item is JoinClassItem joinClassItem)
        {
            if (joinClassItem.ReviewStatus == "等待审核")
			{
				btnAgree.IsEnabled = true;
				btnReject.IsEnabled = true;
            }
            if (joinClassItem.ReviewStatus == "同意")
            {
                btnAgree.IsEnabled = false;
                btnReject.IsEnabled = true;
            }
            if (joinClassItem.ReviewStatus == "拒绝")
            {
                btnAgree.IsEnabled = true;
                btnReject.IsEnabled = false;
            }
        }
    }

    private async void btnAgree_Clicked(object sender, EventArgs e)
    {
		if (listViewJoinClass.SelectedItem is null)
			return;
		if (listViewJoinClass.SelectedItem is not JoinClassItem joinClassItem)
			return;
		if (joinClassItem.ReviewStatus == "同意")//已经同意了
			return;
		// The listed item is changed before it is sent; a non-null result replaces it at the top
		// of the list, and a refused review puts its status and time back.
		string oldStatus = joinClassItem.ReviewStatus;
		DateTime oldTime = joinClassItem.ReviewTime;
		joinClassItem.ReviewStatus = "同意";
		joinClassItem.ReviewTime = DateTime.Now;
		var ret = await joinClassViewModel.joinClassService.ReviewJoinClass(joinClassItem);
		if (ret is not null)
		{
			joinClassViewModel.joinClassItems.Remove(joinClassItem);
			joinClassViewModel.joinClassItems.Insert(0, ret);
		}
		else
		{
			joinClassItem.ReviewStatus = oldStatus;
			joinClassItem.ReviewTime = oldTime;
		}
		// Both buttons go off after every review, sent or restored, until another item is tapped.
		btnAgree.IsEnabled = false;
		btnReject.IsEnabled = false;

        ClassItem tmpClassItem = classesViewModel.selectedClassItem;
        // Setting null and then the same item makes two real changes to selectedClassItem, so
        // anything that reacts to its change runs again for this class.
        classesViewModel.selectedClassItem = null;
        classesViewModel.selectedClassItem = tmpClassItem;
    }

    private async void btnReject_Clicked(object sender, EventArgs e)
    {
        if (listViewJoinClass.SelectedItem is null)
            return;
        if (listViewJoinClass.SelectedItem is not JoinClassItem joinClassItem)
            return;
        if (joinClassItem.ReviewStatus == "拒绝")//已经拒绝了
            return;
        // Same steps as the agree handler with the reject status: change locally, send, replace
        // the item on a non-null result, restore it otherwise.
        string oldStatus = joinClassItem.ReviewStatus;
        DateTime oldTime = joinClassItem.ReviewTime;
        joinClassItem.ReviewStatus = "拒绝";
        joinClassItem.ReviewTime = DateTime.Now;
        var ret = await joinClassViewModel.joinClassService.ReviewJoinClass(joinClassItem);
        if (ret is not null)
        {
            joinClassViewModel.joinClassItems.Remove(joinClassItem);
            joinClassViewModel.joinClassItems.Insert(0, ret);
        }
        else
        {
            joinClassItem.ReviewStatus = oldStatus;
            joinClassItem.ReviewTime = oldTime;
        }
        btnAgree.IsEnabled = false;
        btnReject.IsEnabled = false;

        ClassItem tmpClassItem = classesViewModel.selectedClassItem;
        classesViewModel.selectedClassItem = null;
        classesViewModel.selectedClassItem = tmpClassItem;

    }

    private void imageTapGes_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is Image image)
        {
            imgPreview.Source = image.Source;
            imgPreview.IsVisible = true;
            // Starting at scale 0 makes the preview grow to full size over 200 ms; the animation
            // is not awaited.
            imgPreview.Scale = 0;
            imgPreview.ScaleTo(1, 200);
        }
    }

    private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
    {
        // Scale is reset to 1 so the shrink starts from full size even if the opening animation
        // was cut short; hiding waits for the shrink to end.
        imgPreview.Scale = 1;
        await imgPreview.ScaleTo(0, 200);
        imgPreview.IsVisible = false;
    }
}
