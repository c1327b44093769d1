using cymeNo.Platforms.Android;
using cymeNo.ViewModels;
using cymeNo.Models;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Dispatching;
using CommunityToolkit.Maui.Views;
using Android.Content;
using CommunityToolkit.Maui.Converters;

namespace cymeNo.Views
{
    public partial class MainPage : ContentPage
    {
        private object LoadDataTemplate()
        {
            var CovierImg = new Image();
            // Crops overflow rather than letterboxing.
            CovierImg.Aspect = Aspect.AspectFill;
            // Resolved against each item at runtime; a missing ImageUrl property leaves the
            // picture blank without error.
            CovierImg.SetBinding(Image.SourceProperty, new Binding("ImageUrl"));
            var grid = new Grid();
            grid.Children.Add(CovierImg);
            return grid;
        }
    }
}
