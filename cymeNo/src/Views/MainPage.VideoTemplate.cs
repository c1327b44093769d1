/*
 * Builds the visual tree for one item of the video list in code: a grid that layers a cover image,
 * a top panel with a fixed caption and the teacher's comment, and a bottom panel with user name,
 * score name and record time. Item fields bind to each item's own context. The tap command and
 * image height come from the BindingContext of cvVideos instead, so every item shares them.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace cymeNo.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Creates a fresh Grid on each call, so no two items share controls.
        /// </summary>
        private object LoadDataTemplate()
        {
            var itemGrid = new Grid
            {
                Margin = new Thickness(1),
            };

            var tapGesture = new TapGestureRecognizer();
            // The item's own binding context is the data item, so the command is looked up through
            // cvVideos' BindingContext.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TappedCommand", source: cvVideos));
            // The path "." passes the tapped data item itself as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            itemGrid.GestureRecognizers.Add(tapGesture);

            var snapImage = new Image
            {
                Aspect = Aspect.AspectFill,
            };
            snapImage.SetBinding(Image.SourceProperty, new Binding("FullVideoSnapUrl"));
            // Every image takes its height from the one shared ItemHeight value, so items stay
            // uniform; AspectFill crops the picture to fill that box.
            snapImage.SetBinding(VisualElement.HeightRequestProperty, new Binding("BindingContext.ItemHeight", source: cvVideos));
            itemGrid.Children.Add(snapImage);

            // Sits in the same cell as the image and is pinned to the top by Start, so it overlays
            // the picture with a translucent grey brush.
            var commentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                },
                BackgroundColor = Colors.SeaGreen,
                Background = new SolidColorBrush(new Color(0.4f, 0.4f, 0.4f, 0.4f)),
                VerticalOptions = LayoutOptions.Start,
            };

            var commentTitleLabel = new Label
            {
                Text = "老师点评",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Colors.White,
            };
            commentGrid.Children.Add(commentTitleLabel);

            var commentLabel = new Label
            {
                MaxLines = 2,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Colors.White,
            };
            // The caption label above defaults to row 0, so the comment goes beneath it, capped at
            // two lines.
            Grid.SetRow(commentLabel, 1);
            commentLabel.SetBinding(Label.TextProperty, new Binding("TeacherComment"));
            commentGrid.Children.Add(commentLabel);

            itemGrid.Children.Add(commentGrid);

            // End pins this panel to the bottom of the image.
            var infoGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                },
                BackgroundColor = Colors.SeaGreen,
                Background = new SolidColorBrush(new Color(0.4f, 0.4f, 0.4f, 0.4f)),
                VerticalOptions = LayoutOptions.End,
            };

            var userNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Colors.White,
            };
            Grid.SetRow(userNameLabel, 0);
            userNameLabel.SetBinding(Label.TextProperty, new Binding("UserName"));
            infoGrid.Children.Add(userNameLabel);

            var scoreNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Colors.White,
            };
            Grid.SetRow(scoreNameLabel, 1);
            // Wraps the name in book-title brackets, so a ScoreName of Song shows as 《Song》,
            // truncated at the tail if too long.
            scoreNameLabel.SetBinding(Label.TextProperty, new Binding("ScoreName", stringFormat: "《{0}》"));
            infoGrid.Children.Add(scoreNameLabel);

            var recordTimeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Colors.White,
            };
            Grid.SetRow(recordTimeLabel, 2);
            // The format has no zero padding, so a minute of 7 shows as 7 rather than 07.
            recordTimeLabel.SetBinding(Label.TextProperty, new Binding("RecordTime", stringFormat: "{0:yy/M/d H:m}"));
            infoGrid.Children.Add(recordTimeLabel);

            itemGrid.Children.Add(infoGrid);

            return itemGrid;
        }
    }
}
