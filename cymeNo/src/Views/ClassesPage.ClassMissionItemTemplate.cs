/*
 * Builds, in code, the row template for a list of class missions. Each row is a ViewCell whose
 * grid shows the bound item's name, state and end time on the left and two image buttons on the
 * right. The buttons bind their commands to the BindingContext of the element named
 * "listViewMission", which is found through the page's name scope. Each button passes the row's
 * own item as its parameter. The page's scope is captured when the template object is created, so
 * it must exist on the page by then.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace cymeNo.Views;

public partial class ClassesPage : ContentPage
{
    /// <summary>
    /// The page's name scope is handed to the template so its buttons can reach the list element by
    /// name.
    /// </summary>
    object LoadClassMissionItemTemplate() => new ClassMissionTemplate { pageScope = NameScope.GetNameScope(this) }.LoadDataTemplate();

    private sealed partial class ClassMissionTemplate
    {
        internal INameScope pageScope;
        internal object LoadDataTemplate()
        {
            // This is looked up once per loaded row, and both buttons in the row bind to this same
            // object.
            object listViewMission = FindListViewMission();

            // Two auto rows hold the title and the status. The star column takes the remaining
            // width, leaving the auto column to the buttons.
            var rowGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto)),
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto))
            };

            var titleLayout = new HorizontalStackLayout();
            var nameLabel = new Label { Padding = new Thickness(5d, 0d, 0d, 0d) };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", stringFormat: "🎼《{0}》"));
            titleLayout.Children.Add(nameLabel);
            // With no row or column set, the title sits in row 0, column 0.
            rowGrid.Children.Add(titleLayout);

            var statusLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Start };
            Grid.SetRow(statusLayout, 1);
            var stateLabel = new Label { TextColor = Colors.Blue };
            stateLabel.SetBinding(Label.TextProperty, new Binding("MissionState"));
            statusLayout.Children.Add(stateLabel);
            var endTimeLabel = new Label { Padding = new Thickness(5d, 0d, 0d, 0d) };
            // Month and day show without leading zeros, and the time is on a 24-hour clock.
            endTimeLabel.SetBinding(Label.TextProperty, new Binding("EndTime", stringFormat: "⏳{0:yyyy/M/d HH:mm}"));
            statusLayout.Children.Add(endTimeLabel);
            rowGrid.Children.Add(statusLayout);

            var buttonGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto)),
                Margin = new Thickness(0d, 0d, 5d, 0d)
            };
            // Spanning both rows keeps the buttons beside both the title and the status.
            Grid.SetRowSpan(buttonGrid, 2);
            Grid.SetColumn(buttonGrid, 1);

            var detailButton = new ImageButton
            {
                Source = ImageSource.FromFile("detailinfo.png"),
                HeightRequest = 30d,
                WidthRequest = 30d
            };
            // The command comes from the list's BindingContext and not from the row, whose own
            // BindingContext is the item. The "." binding passes that item as the parameter.
            detailButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.LabDetailCommand", source: listViewMission));
            detailButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            detailButton.Margin = new Thickness(0d, 0d, 5d, 0d);
            buttonGrid.Children.Add(detailButton);

            var enterButton = new ImageButton
            {
                Source = ImageSource.FromFile("entermis.png"),
                HeightRequest = 28d,
                WidthRequest = 28d
            };
            // This places the enter button to the right of the detail button in buttonGrid.
            Grid.SetColumn(enterButton, 1);
            enterButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.LabDoMissionCommand", source: listViewMission));
            enterButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            buttonGrid.Children.Add(enterButton);

            rowGrid.Children.Add(buttonGrid);

            // The grid is wrapped in a ViewCell so the template yields a cell.
            return new ViewCell { View = rowGrid };
        }

        private object FindListViewMission()
        {
            // Returns null when the page's scope is not set or does not hold "listViewMission".
            return pageScope?.FindByName("listViewMission");
        }
    }
}
