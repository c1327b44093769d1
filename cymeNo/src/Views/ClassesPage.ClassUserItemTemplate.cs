/*
 * Builds in code the visual tree for one class member's row: a rounded 40×40 picture, the name
 * with a star count, today's practice minutes, and a full-width progress line with percent and
 * mission-times labels. Every value comes from a binding path resolved against the item's binding
 * context. Each call returns a new grid with its own name scope.
 */
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Alerts;
using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using cymeNo.Services;
using cymeNo.Models;
using System.Text.Json;
using Colors = Microsoft.Maui.Graphics.Colors;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;
using Button = Microsoft.Maui.Controls.Button;
using Microsoft.Maui.Layouts;

namespace cymeNo.Views;

public partial class ClassesPage : ContentPage
{
    public object LoadClassUserItemTemplate()
    {
        // Three auto-height rows, plus an auto-width picture column next to a star column that
        // takes the remaining width.
        Grid grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        Border border = new Border
        {
            Margin = new Thickness(5, 0, 0, 0),
            HeightRequest = 40,
            WidthRequest = 40,
            HorizontalOptions = LayoutOptions.Start,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(10, 10, 10, 10)
            },
        };
        // The StyleId matches the name registered in the name scope below. Tapping the picture
        // goes to the page's imageTapGes_Tapped handler.
        TapGestureRecognizer imageTapGes = new TapGestureRecognizer { StyleId = "imageTapGes" };
        imageTapGes.Tapped += imageTapGes_Tapped;

        // Spanning rows 0 and 1 puts the picture beside both the name line and the minutes line.
        // Row and column default to 0.
        Grid.SetRowSpan(border, 2);

        Image image = new Image
        {
            Aspect = Aspect.AspectFill,
            HeightRequest = 40,
            WidthRequest = 40,
            GestureRecognizers = { imageTapGes },
        };
        // Binding paths are plain strings looked up on each item at runtime. A misspelled property
        // name raises no error and just leaves the control empty.
        image.SetBinding(Image.SourceProperty, "FullPathImageUrl");

        border.Content = new Grid { Children = { image } };
        grid.Children.Add(border);

        HorizontalStackLayout nameSl = new HorizontalStackLayout { Padding = new Thickness(10, 0, 0, 0), HorizontalOptions = LayoutOptions.Start };
        Grid.SetColumn(nameSl, 1);
        Label nameLabel = new Label { FontAttributes = FontAttributes.Bold };
        nameLabel.SetBinding(Label.TextProperty, "Name");
        nameSl.Children.Add(nameLabel);
        Label starsLabel = new Label { TextColor = Colors.Blue, Margin = new Thickness(10, 0, 5, 0), FontAttributes = FontAttributes.Bold };
        starsLabel.SetBinding(Label.TextProperty, "Stars");
        nameSl.Children.Add(starsLabel);
        nameSl.Children.Add(new Label { Text = "⭐" });

        grid.Children.Add(nameSl);

        HorizontalStackLayout SpendMinSl = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Start };
        Grid.SetRow(SpendMinSl, 1);
        Grid.SetColumn(SpendMinSl, 1);
        Label spendMinLabel = new Label { Padding = new Thickness(10, 0, 0, 0) };
        // The bound SpendMin fills the {0} slot, so a value of 30 shows as practising 30 minutes
        // today.
        spendMinLabel.SetBinding(Label.TextProperty, "SpendMin", stringFormat: "🎹今日练琴{0}分钟");
        SpendMinSl.Children.Add(spendMinLabel);

        grid.Children.Add(SpendMinSl);

        // The bar column gets whatever width is left after the fixed 40 and 35 units for the two
        // labels. On a 300-unit-wide row, that leaves 225 for the bar.
        Grid progressGrid = new Grid
        {
            StyleId = "gridProgress",
            ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition { Width = new GridLength(40,GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(35,GridUnitType.Absolute) },
                }
        };
        // Spanning both outer columns lets the progress line run under the picture as well as the
        // text.
        Grid.SetRow(progressGrid, 2);
        Grid.SetColumnSpan(progressGrid, 2);

        ProgressBar progressBar = new ProgressBar();
        Grid.SetColumn(progressBar, 0);
        // ProgressBar keeps Progress between 0 and 1, so the bound value must already be a
        // fraction rather than a percentage.
        progressBar.SetBinding(ProgressBar.ProgressProperty, "Progress");
        progressGrid.Children.Add(progressBar);

        Label percentLabel = new Label
        {
            TextColor = Colors.Blue,
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(percentLabel, 1);
        percentLabel.SetBinding(Label.TextProperty, "Percent");
        progressGrid.Children.Add(percentLabel);

        Label missionTimesLabel = new Label
        {
            TextColor = Colors.Blue,
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(missionTimesLabel, 2);
        missionTimesLabel.SetBinding(Label.TextProperty, "MissionTimes");
        progressGrid.Children.Add(missionTimesLabel);

        grid.Children.Add(progressGrid);

        // Because each generated grid gets its own scope, every item can register the same two
        // names without clashing. A name lookup from this grid finds only this item's controls.
        INameScope nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);
        nameScope.RegisterName("imageTapGes", imageTapGes);
        nameScope.RegisterName("gridProgress", progressGrid);

        return grid;
    }
}
