/*
 * Builds, entirely in code, the view tree for one row of a user mission list and returns it
 * wrapped in a ViewCell. Each label and the progress bar bind to properties of the row's item:
 * TimeTip, Name, EndTime, MissionProgress, MissionPercent and MissionTimes. The detail button
 * instead takes its command from an element named "listViewUserMissions", looked up through
 * pageScope. For that lookup to succeed, pageScope has to be assigned before LoadDataTemplate
 * runs.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace cymeNo.Views
{
  /// <summary>MainPage。</summary>
  public partial class MainPage : ContentPage
  {
    private sealed partial class UserMissionTemplate
    {
      /// <summary>
      /// Read only inside LoadDataTemplate, so assigning it after a cell has been built does not
      /// rewire that cell's button.
      /// </summary>
      internal INameScope pageScope;
      /// <summary>
      /// Every call creates a new, independent set of views, so rows never share controls. The
      /// result is typed object but is always a ViewCell.
      /// </summary>
      internal object LoadDataTemplate()
      {
        Label timeTipLabel = new Label()
        {
          Padding = new Thickness(5.0, 0.0, 0.0, 0.0),
          HorizontalOptions = LayoutOptions.Center,
          TextColor = Colors.Blue
        };
        // The stringFormat puts the bound TimeTip value in place of {0}.
        timeTipLabel.SetBinding(Label.TextProperty, new Binding("TimeTip", stringFormat: "还剩{0}日"));

        Label nameLabel = new Label()
        {
          Padding = new Thickness(5.0, 0.0, 0.0, 0.0),
          HorizontalOptions = LayoutOptions.Center,
          LineBreakMode = LineBreakMode.TailTruncation
        };
        nameLabel.SetBinding(Label.TextProperty, new Binding("Name", stringFormat: "🎼《{0}》"));

        HorizontalStackLayout titleStack = new HorizontalStackLayout()
        {
          Children = { timeTipLabel, nameLabel }
        };

        Grid titleGrid = new Grid()
        {
          Children = { titleStack }
        };
        // The title occupies the top-left cell of rootGrid, above detailGrid in row 1.
        Grid.SetRow(titleGrid, 0);
        Grid.SetColumn(titleGrid, 0);

        Label endTimeLabel = new Label()
        {
          Padding = new Thickness(5.0, 0.0, 0.0, 0.0)
        };
        // The single-letter specifiers M, d, H and m print without a leading zero, so a minute
        // value of 7 shows as "7", not "07".
        endTimeLabel.SetBinding(Label.TextProperty, new Binding("EndTime", stringFormat: "⏳{0:yyyy/M/d H:m}"));

        HorizontalStackLayout endTimeStack = new HorizontalStackLayout()
        {
          Children = { endTimeLabel }
        };

        ProgressBar missionProgressBar = new ProgressBar()
        {
          ProgressColor = new Color(0.0f, 0.5921569f, 0.654902f, 1f),
          Margin = new Thickness(0.0, 0.0, 0.0, 0.0)
        };
        Grid.SetColumn(missionProgressBar, 0);
        // ProgressBar.Progress expects a fraction from 0 to 1, so MissionProgress should be in
        // that range rather than a percentage.
        missionProgressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("MissionProgress"));

        Label missionPercentLabel = new Label()
        {
          Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
          TextColor = Colors.Blue,
          HorizontalOptions = LayoutOptions.End
        };
        missionPercentLabel.SetBinding(Label.TextProperty, new Binding("MissionPercent"));
        Grid.SetColumn(missionPercentLabel, 1);

        Label missionTimesLabel = new Label()
        {
          Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
          TextColor = Colors.Blue,
          HorizontalOptions = LayoutOptions.End
        };
        missionTimesLabel.SetBinding(Label.TextProperty, new Binding("MissionTimes"));
        Grid.SetColumn(missionTimesLabel, 2);

        // The star column gets whatever width is left after the fixed 40 and 35 units. For
        // example, in a 200-unit-wide grid the bar gets 125 units.
        Grid progressGrid = new Grid()
        {
          ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition[3]
          {
            new ColumnDefinition(GridLength.Star),
            new ColumnDefinition(new GridLength(40.0)),
            new ColumnDefinition(new GridLength(35.0))
          }),
          Children = { missionProgressBar, missionPercentLabel, missionTimesLabel }
        };
        // detailGrid splits its width evenly between two star columns, so the end time and the
        // progress area each get half.
        Grid.SetColumn(progressGrid, 1);

        Grid detailGrid = new Grid()
        {
          ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition[2]
          {
            new ColumnDefinition(GridLength.Star),
            new ColumnDefinition(GridLength.Star)
          }),
          Children = { endTimeStack, progressGrid }
        };
        Grid.SetRow(detailGrid, 1);
        Grid.SetColumn(detailGrid, 0);

        // Null when the page's scope is not set or does not know "listViewUserMissions".
        object listViewUserMissions = pageScope?.FindByName("listViewUserMissions");

        ImageButton detailButton = new ImageButton()
        {
          Source = ImageSource.FromFile("detailinfo.png"),
          HeightRequest = 30.0,
          WidthRequest = 30.0
        };
        // The command is read from the named list element's BindingContext, not from the row item,
        // which is this cell's own context. The "." binding on the next line passes the row item
        // itself as the parameter.
        detailButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.LabDetailCommand", source: listViewUserMissions));
        detailButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

        Grid buttonGrid = new Grid()
        {
          ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition[2]
          {
            new ColumnDefinition(GridLength.Auto),
            new ColumnDefinition(GridLength.Auto)
          }),
          Margin = new Thickness(5.0, 0.0, 5.0, 0.0),
          Children = { detailButton }
        };
        // Spanning both rows places the button to the right of the title and detail rows, in
        // rootGrid's Auto-sized column 1.
        Grid.SetRowSpan(buttonGrid, 2);
        Grid.SetColumn(buttonGrid, 1);

        Grid rootGrid = new Grid()
        {
          RowDefinitions = new RowDefinitionCollection(new RowDefinition[2]
          {
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto)
          }),
          ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition[2]
          {
            new ColumnDefinition(GridLength.Star),
            new ColumnDefinition(GridLength.Auto)
          }),
          Children = { titleGrid, detailGrid, buttonGrid }
        };

        // Wrapping the grid in a ViewCell lets it be used as a list row.
        ViewCell cell = new ViewCell();
        cell.View = rootGrid;
        return cell;
      }
    }
  }
}
