/*
 * Displays a book's scores: Shell query parameters supply the book name, shown in a label, and a
 * scores view model that becomes the page's binding context. Tapping an image opens an animated
 * enlarged preview, tapping the preview hides it, and the back button navigates up.
 */
using cymeNo.ViewModels;

namespace cymeNo.Views;

[QueryProperty(nameof(scoresViewModel), nameof(ScoresViewModel))]
[QueryProperty(nameof(BookName), nameof(BookName))]
public partial class BookScoresPage : ContentPage
{
    public string BookName
    {
        get => bookname;
        set 
        {
            bookname = value;
            OnPropertyChanged(nameof(BookName));
            // The label is set directly in the setter, so the name shows whatever the binding
            // context is.
            this.labBookName.Text = BookName;
        }
    }

    public ScoresViewModel scoresViewModel
    {
        get => svm;
        set
        {
            svm = value;
            OnPropertyChanged(nameof(scoresViewModel));
            // 绑定页面到对应的值
            this.BindingContext = scoresViewModel;

        }
    }


    public BookScoresPage()
    {
        InitializeComponent();
    }
    private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
    {
        this.imgPreview.Scale = 1;
        // Awaiting the shrink keeps the preview visible until the animation ends.
        await this.imgPreview.ScaleTo(0, 200);
        this.imgPreview.IsVisible = false;
    }

    private void imageTapGes_Tapped(object sender, TappedEventArgs e)
    {
        var img = sender as Image;
        if (img != null)
        {
            this.imgPreview.Source = img.Source;
            this.imgPreview.IsVisible = true;
            // Starting at scale 0 makes the preview grow in. The animation isn't awaited, so the
            // handler returns while it runs.
            this.imgPreview.Scale = 0;
            this.imgPreview.ScaleTo(1, 200);
        }
    }

    private async void imgBtnBack_Clicked(object sender, EventArgs e)
    {
        // ".." pops one level off the Shell navigation stack.
        await Shell.Current.GoToAsync("..");
    }


    public string bookname;
    public ScoresViewModel svm;
    private void imgBtnBack_Pressed(object sender, EventArgs e)
    {
        // While held, the button is enlarged; Released restores it to 1.0.
        this.imgBtnBack.Scale = 1.5;
    }
    private void imgBtnBack_Released(object sender, EventArgs e)
    {
        this.imgBtnBack.Scale = 1.0;
    }
}
