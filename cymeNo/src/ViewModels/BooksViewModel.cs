/*
 * Loads books from a BookService into an observable collection for binding, and narrows that
 * collection with a title search. RequestBooks must run first, because it fills the source list
 * that Search filters and creates Books.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using cymeNo.Services;
using cymeNo.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace cymeNo.ViewModels
{
    class BooksViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<Book> Books { get; private set; }

        List<Book> source;

        BookService bookService;

        public BooksViewModel()
        {
            bookService = new BookService();
        }

        /// <summary>
        /// Matches any part of BookName ignoring case, so "ring" keeps "The Ring" and an empty
        /// searchText keeps every book. Books that don't match are removed, and matching books
        /// missing from Books are appended at the end, so restored books can come back out of their
        /// first order.
        /// </summary>
        public void Search(string searchText)
        {
            List<Book> filtered = source.Where(book => book.BookName.ToLower().Contains(searchText.ToLower())).ToList();
            foreach (Book book in source)
            {
                if (!filtered.Contains(book))
                {
                    Books.Remove(book);
                }
                else
                {
                    if (!Books.Contains(book))
                    {
                        Books.Add(book);
                    }
                }
            }
        }

        // 請求所有的書
        public async Task RequestBooks()
        {
            source = await bookService.GetAllAsync();
            // Books is replaced rather than refilled, so bindings only see the new collection
            // after PropertyChanged is raised.
            Books = new ObservableCollection<Book>(source);
            OnPropertyChanged(nameof(Books));
        }

        public Book selectedBook { get; private set; }

        // ListView 格子高
        public double ItemHeight { get; set; }

        // ListView 格子寬
        public double ItemWidth { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
