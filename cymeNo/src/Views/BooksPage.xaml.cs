/*
 * Shows a grid of books, filters it from a search bar and opens a scores page for a tapped book.
 * Books load at construction, and scores are requested when the page appears. Appearing and the
 * app's "Resumed" message reload either collection only when it is null or empty. The isDisappear
 * flag, set by Appearing and Disappearing, makes the resume handler do nothing while the page is
 * hidden.
 */
using cymeNo.ViewModels;

namespace cymeNo.Views;

public partial class BooksPage : ContentPage
{
	BooksViewModel booksViewModel;
    ScoresViewModel scoresViewModel;
    /// <summary>
    /// Starts true so a "Resumed" message that arrives before the page first appears is ignored.
    /// </summary>
    bool isDisappear = true;
    public BooksPage()
	{
		InitializeComponent();

		booksViewModel = new BooksViewModel();

        // Pixels are divided by density to get device-independent units, then by four, e.g. 1080
        // px at density 3 gives an item width of 90.
        booksViewModel.ItemWidth = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density /4;
        // Height is width times 1.414, so a width of 90 gives a height of about 127.3.
        booksViewModel.ItemHeight = booksViewModel.ItemWidth * 1.414;

        scoresViewModel = new ScoresViewModel();
        cvBooks.BindingContext = booksViewModel;
        searchBar.TextChanged += SearchBar_TextChanged;
        cvBooks.SelectionChanged +=CvBooks_SelectionChanged;
        this.Appearing += BooksPage_Appearing;
        this.Disappearing += BooksPage_Disappearing;

        LoadBooks();
        MessagingCenter.Subscribe<App>(this, "Resumed", (sender) =>
        {
            if (isDisappear)
            {
                return;
            }
            if (booksViewModel.Books == null || booksViewModel.Books.Count == 0)
            {
                LoadBooks();
            }
            if (scoresViewModel.Scores == null || scoresViewModel.Scores.Count == 0)
            {
                scoresViewModel.RequestScores();
            }
        });
    }

    private void BooksPage_Disappearing(object? sender, EventArgs e)
    {
        isDisappear = true;
    }

    private void BooksPage_Appearing(object? sender, EventArgs e)
    {
        isDisappear = false;
        if (booksViewModel.Books == null || booksViewModel.Books.Count == 0)
        {
            LoadBooks();
        }
        if (scoresViewModel.Scores == null || scoresViewModel.Scores.Count == 0)
        {
            scoresViewModel.RequestScores();
        }
    }

    /// <summary>
    /// Because this is async void, callers continue at once and the list fills when RequestBooks
    /// completes.
    /// </summary>
    async void LoadBooks()
    {
        await booksViewModel.RequestBooks();
    }

    private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        booksViewModel.Search(e.NewTextValue);
    }
    void CvBooks_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem later in this method raises the event again, and this check ends
        // that second call.
        if (cvBooks.SelectedItem == null)
        {
            return;
        }
        var book = e.CurrentSelection.FirstOrDefault() as Models.Book;
        if (book == null)
        {
            return;
        }
        // Navigation is skipped until scores have loaded; the selection is cleared all the same,
        // so the book can be tapped again.
        if (scoresViewModel == null || scoresViewModel.Scores == null)
        {
            cvBooks.SelectedItem = null;
            return;
        }
        // The same scores view model is passed on under its type name, so the scores page receives
        // it after SearchBookId has run with this book's id.
        scoresViewModel.SearchBookId(book.Id);
        Dictionary<string, object> pairs = new()
        {
            { nameof(ScoresViewModel),scoresViewModel },
            {"BookName",book.BookName }
        };
        Shell.Current.GoToAsync("bookScoresPage", true, pairs);
        cvBooks.SelectedItem = null;
    }
}
