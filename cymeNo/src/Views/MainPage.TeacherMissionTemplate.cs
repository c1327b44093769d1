/*
 * Builds in code the row view for a list of teacher missions. Each row is a ViewCell whose grid
 * shows title labels, state and deadline labels, and a column of three image buttons. Labels bind
 * to the row item. Buttons take their commands from the BindingContext of the page element named
 * listViewTeacherMissions, found through pageScope.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace cymeNo.Views;

public partial class MainPage : ContentPage
{
	private sealed partial class TeacherMissionTemplate
	{
		/// <summary>
		/// Set this before LoadDataTemplate runs, since FindReference looks up the list view in
		/// this scope.
		/// </summary>
		internal INameScope pageScope;
		/// <summary>
		/// Returns a new cell on each call, so every row gets its own controls.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var classNameLabel = new Label { Padding = new Thickness(5, 0, 0, 0) };
			classNameLabel.SetBinding(Label.TextProperty, new Binding("ClassName", stringFormat: "[{0}]"));
			var nameLabel = new Label { Padding = new Thickness(5, 0, 0, 0) };
			nameLabel.SetBinding(Label.TextProperty, new Binding("Name", stringFormat: "《{0}》"));
			var titleLayout = new HorizontalStackLayout { classNameLabel, nameLabel };
			Grid.SetRow(titleLayout, 0);

			var stateLabel = new Label { Padding = new Thickness(5, 0, 0, 0) };
			stateLabel.SetBinding(Label.TextProperty, new Binding("MissionState"));
			stateLabel.TextColor = Colors.Blue;
			var timeTipLabel = new Label
			{
				Padding = new Thickness(5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Colors.Blue
			};
			timeTipLabel.SetBinding(Label.TextProperty, new Binding("TimeTip", stringFormat: "还剩{0}天"));
			var endTimeLabel = new Label { Padding = new Thickness(0, 0, 0, 0) };
			// The M, d, H and m specifiers add no leading zeros, so a minute below ten shows as
			// one digit.
			endTimeLabel.SetBinding(Label.TextProperty, new Binding("EndTime", stringFormat: "⏳{0:yyyy/M/d H:m}"));
			var stateLayout = new HorizontalStackLayout { stateLabel, timeTipLabel, endTimeLabel };
			Grid.SetRow(stateLayout, 1);

			var detailButton = new ImageButton
			{
				Source = ImageSource.FromFile("detailinfo.png"),
				Margin = new Thickness(0, 0, 5, 0),
				HeightRequest = 28,
				WidthRequest = 28
			};
			// The row's own context is the mission item, so the command is read from the list
			// view's context. The "." binding passes that item as the command parameter.
			detailButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.LabDetailCommand", source: FindReference("listViewTeacherMissions")));
			detailButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

			var weChatButton = new ImageButton { Source = ImageSource.FromFile("wechat.png") };
			weChatButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ImgBtnWeChatCommand", source: FindReference("listViewTeacherMissions")));
			weChatButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

			var checkButton = new ImageButton
			{
				Source = ImageSource.FromFile("check.png"),
				Margin = new Thickness(5, 0, 5, 0)
			};
			checkButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ImgBtnCheckCommand", source: FindReference("listViewTeacherMissions")));
			checkButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

			var actionLayout = new HorizontalStackLayout { detailButton, weChatButton, checkButton };
			// The button stack spans both rows of the auto-sized second column, and the star
			// column gives the labels the remaining width.
			Grid.SetRowSpan(actionLayout, 2);
			Grid.SetColumn(actionLayout, 1);

			var grid = new Grid
			{
				RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
				ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
			};
			grid.Children.Add(titleLayout);
			grid.Children.Add(stateLayout);
			grid.Children.Add(actionLayout);

			return new ViewCell { View = grid };
		}

		private object FindReference(string name)
		{
			// Null comes back when the page's scope is not set or does not know the name.
			return pageScope?.FindByName(name);
		}
	}
}
