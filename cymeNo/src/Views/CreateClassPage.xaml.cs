/*
 * Lets a logged-in teacher create a class: Shell navigation passes in the shared ClassesViewModel,
 * and the create button builds a ClassItem from the entries and the teacher's profile, then sends
 * it through ClassService. On success the returned item is added to the view model's list and
 * selected, and the page pops back; on failure the service's response text is shown instead.
 */
using cymeNo.Models;
using cymeNo.Services;
using cymeNo.ViewModels;
using System;
using System.Text.Json;

namespace cymeNo.Views;

[QueryProperty(nameof(ClassesViewModel), nameof(ClassesViewModel))]
public partial class CreateClassPage
{
    ClassService _classService;
    public ClassesViewModel classesViewModel;
	public ClassesViewModel ClassesViewModel
	{
		get { return classesViewModel; }
		set
		{
			classesViewModel = value;
			OnPropertyChanged();
			OnClassesViewModelChanged();
		}
	}

	public CreateClassPage()
	{
		InitializeComponent();
        _classService = new ClassService();
    }
	public void OnClassesViewModelChanged()
	{
    }

    private async void btnCreateClass_Clicked(object sender, EventArgs e)
    {
        // Each guard returns silently, so a missing view model, a user who is not logged in or not
        // a teacher, or a blank name leaves the page unchanged with no notice.
        if (classesViewModel == null)
        {
            return;
        }
        if (classesViewModel.user == null)
        {
            return;
        }
        if (!classesViewModel.user.isLogin)
        {
            return;
        }
        if (classesViewModel.user.localUser == null)
        {
            return;
        }
        if (!classesViewModel.user.localUser.IsTeacher)
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(entryClassName.Text))
        {
            return;
        }
        ClassItem new_item = new ClassItem();
        new_item.Name = entryClassName.Text;
        new_item.Description = entryClassSummary.Text;
        new_item.CreateTime = DateTime.Now;
        new_item.TeacherId = ClassesViewModel.user.localUser.Id;
        new_item.TeacherName = ClassesViewModel.user.localUser.Name;
        new_item.TeacherImageUrl = classesViewModel.user.localUser.ImageUrl;
        ClassItem classItem = await _classService.CreateClass(new_item);
        // A null result means creation failed, and the list is left untouched.
        if (classItem == null)
        {
            labNotice.Text = _classService.responseInfo.ContentString;
            return;
        }       
        // The item the service returned, not new_item, is the one added and selected.
        ClassesViewModel.ClassItems.Add(classItem);
        ClassesViewModel.selectedClassItem = classItem;
        await Shell.Current.GoToAsync("..", true);
    }
}
