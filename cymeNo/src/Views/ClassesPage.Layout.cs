/*
 * Builds the class page's view in code as a grid of three rows. The rows hold the user's classes,
 * the chosen class's members and its missions, each under a coloured header bar whose image
 * buttons call the page's click handlers. The lists take their items by binding from ClassItems,
 * ClassUsers and ClassMissions on the binding context.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Internals;
using cymeNo.Models;
using cymeNo.ViewModels;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Image = Microsoft.Maui.Controls.Image;

namespace cymeNo.Views;

public partial class ClassesPage : ContentPage
{
    Border borderJoinClass;
    Label labJoinClass;
    ImageButton imgBtnAddClass;
    ImageButton imgBtnDeleteClass;
    ImageButton imgBtnShareClass;
    ImageButton imgBtnJoinClass;
    ImageButton imgBtnUserClasses;
    /// <summary>
    /// Its selection is bound to selectedClassItem, and it is registered by name so it can be
    /// looked up as "cvClasses".
    /// </summary>
    CollectionView cvClasses;
    Border borderClassUsers;
    ImageButton imgBtnReviewJoinClass;
    ImageButton imgBtnChart;
    ImageButton imgBtnClassUserVideos;
    ImageButton imgBtnClassTeacherVideos;
    ImageButton imgBtnClassUsers;
    CollectionView cvClassUsers;
    Border borderClassMissions;
    ImageButton imgBtnClassMissions;
    Label labMissionTip;
    ListView listViewMission;
    /// <summary>
    /// Visibility and spinning are both bound to IsActInd, so the view model alone controls when it
    /// shows.
    /// </summary>
    ActivityIndicator actInd;
    Image imgPreview;
    TapGestureRecognizer imgPreviewTapGes;

    /// <summary>
    /// The root rows are a fixed 130 for classes, then members and missions in a 2:1 split of the
    /// rest. imgPreview spans all three rows and is added last, so it draws above them when shown.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "班级";
        Shell.SetNavBarIsVisible(this, false);

        var headerColor = Color.FromArgb("#0097A7");

        var selectedState = new VisualState { Name = "Selected" };
        selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = headerColor });
        var commonStates = new VisualStateGroup { Name = "CommonStates" };
        commonStates.States.Add(new VisualState { Name = "Normal" });
        commonStates.States.Add(selectedState);
        var gridStyle = new Style(typeof(Grid));
        gridStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { commonStates } });
        Resources.Add(gridStyle);

        Border CreateHeader() => new Border
        {
            BackgroundColor = headerColor,
            HeightRequest = 35,
            HorizontalOptions = LayoutOptions.Fill
        };

        Label CreateHeaderLabel(string text) => new Label
        {
            Padding = new Thickness(10, 0, 0, 0),
            Text = text,
            VerticalOptions = LayoutOptions.Center
        };

        ImageButton CreateToolButton(string source, EventHandler clicked)
        {
            var button = new ImageButton
            {
                Margin = new Thickness(10, 0, 0, 0),
                WidthRequest = 30,
                HeightRequest = 30,
                Source = ImageSource.FromFile(source)
            };
            button.Clicked += clicked;
            return button;
        }

        ImageButton CreateMoreButton(EventHandler clicked)
        {
            var button = new ImageButton
            {
                Padding = new Thickness(0, 0, 5, 0),
                Source = ImageSource.FromFile("categories.png"),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 1
            };
            button.Clicked += clicked;
            return button;
        }

        Grid CreateSection(int row)
        {
            var section = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star)
                }
            };
            Grid.SetRow(section, row);
            return section;
        }

        var rootGrid = new Grid
        {
            Margin = new Thickness(0),
            RowDefinitions =
            {
                new RowDefinition(new GridLength(130)),
                new RowDefinition(new GridLength(2, GridUnitType.Star)),
                new RowDefinition(GridLength.Star)
            }
        };

        // 我的班级
        var classesSection = CreateSection(0);

        borderJoinClass = CreateHeader();
        var classesHeaderGrid = new Grid();
        var classesToolBar = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Start };
        labJoinClass = CreateHeaderLabel("我的班级");
        classesToolBar.Children.Add(labJoinClass);

        imgBtnAddClass = CreateToolButton("addclass.png", imgBtnAddClass_Clicked);
        imgBtnAddClass.IsVisible = false;
        imgBtnAddClass.VerticalOptions = LayoutOptions.Center;
        classesToolBar.Children.Add(imgBtnAddClass);

        imgBtnDeleteClass = CreateToolButton("deleteclass.png", imgBtnDeleteClass_Clicked);
        imgBtnDeleteClass.IsVisible = false;
        imgBtnDeleteClass.VerticalOptions = LayoutOptions.Center;
        classesToolBar.Children.Add(imgBtnDeleteClass);

        imgBtnShareClass = CreateToolButton("share.png", imgBtnShareClass_Clicked);
        imgBtnShareClass.IsVisible = false;
        imgBtnShareClass.VerticalOptions = LayoutOptions.Center;
        classesToolBar.Children.Add(imgBtnShareClass);

        imgBtnJoinClass = CreateToolButton("joinclass.png", imgBtnJoinClass_Clicked);
        imgBtnJoinClass.IsVisible = false;
        imgBtnJoinClass.VerticalOptions = LayoutOptions.Center;
        classesToolBar.Children.Add(imgBtnJoinClass);

        classesHeaderGrid.Children.Add(classesToolBar);
        imgBtnUserClasses = CreateMoreButton(imgBtnUserClasses_Clicked);
        classesHeaderGrid.Children.Add(imgBtnUserClasses);
        borderJoinClass.Content = classesHeaderGrid;
        classesSection.Children.Add(borderJoinClass);

        var classesListGrid = new Grid();
        Grid.SetRow(classesListGrid, 1);
        cvClasses = new CollectionView
        {
            EmptyView = "先加入班级",
            Margin = new Thickness(5, 0, 5, 0),
            ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical),
            SelectionMode = SelectionMode.Single,
            VerticalOptions = LayoutOptions.Fill,
            ItemTemplate = LoadClassItemTemplate()
        };
        Grid.SetRow(cvClasses, 1);
        cvClasses.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("selectedClassItem"));
        cvClasses.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ClassItems"));
        classesListGrid.Children.Add(cvClasses);
        classesSection.Children.Add(classesListGrid);
        rootGrid.Children.Add(classesSection);

        // 班级学员
        var usersSection = CreateSection(1);

        borderClassUsers = CreateHeader();
        var usersHeaderGrid = new Grid();
        var usersToolBar = new HorizontalStackLayout();
        usersToolBar.Children.Add(CreateHeaderLabel("班级学员"));

        imgBtnReviewJoinClass = CreateToolButton("reviewjoinclass.png", imgBtnReviewJoinClass_Clicked);
        imgBtnReviewJoinClass.IsVisible = false;
        usersToolBar.Children.Add(imgBtnReviewJoinClass);

        imgBtnChart = CreateToolButton("chart.png", imgBtnChart_Clicked);
        usersToolBar.Children.Add(imgBtnChart);

        imgBtnClassUserVideos = CreateToolButton("uservideo.png", imgBtnClassUserVideos_Clicked);
        usersToolBar.Children.Add(imgBtnClassUserVideos);

        imgBtnClassTeacherVideos = CreateToolButton("teachervideo.png", imgBtnClassTeacherVideos_Clicked);
        usersToolBar.Children.Add(imgBtnClassTeacherVideos);

        usersHeaderGrid.Children.Add(usersToolBar);
        imgBtnClassUsers = CreateMoreButton(imgBtnClassUsers_Clicked);
        Grid.SetRow(imgBtnClassUsers, 2);
        usersHeaderGrid.Children.Add(imgBtnClassUsers);
        borderClassUsers.Content = usersHeaderGrid;
        usersSection.Children.Add(borderClassUsers);

        var usersListGrid = new Grid();
        Grid.SetRow(usersListGrid, 1);
        cvClassUsers = new CollectionView
        {
            Margin = new Thickness(2, 0, 2, 0),
            EmptyView = "先选择班级",
            SelectionMode = SelectionMode.Single,
            VerticalOptions = LayoutOptions.Fill,
            ItemTemplate = new DataTemplate(LoadClassUserItemTemplate)
        };
        cvClassUsers.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ClassUsers"));
        usersListGrid.Children.Add(cvClassUsers);
        usersSection.Children.Add(usersListGrid);
        rootGrid.Children.Add(usersSection);

        // 班级任务
        var missionsSection = CreateSection(2);

        borderClassMissions = CreateHeader();
        var missionsHeaderGrid = new Grid();
        missionsHeaderGrid.Children.Add(CreateHeaderLabel("班级任务"));
        imgBtnClassMissions = CreateMoreButton(imgBtnClassMissions_Clicked);
        missionsHeaderGrid.Children.Add(imgBtnClassMissions);
        borderClassMissions.Content = missionsHeaderGrid;
        missionsSection.Children.Add(borderClassMissions);

        var missionsListGrid = new Grid();
        Grid.SetRow(missionsListGrid, 1);
        labMissionTip = new Label
        {
            Text = "VIP期限无效，购买VIP会员卡可使用此功能。",
            IsVisible = false,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        missionsListGrid.Children.Add(labMissionTip);

        listViewMission = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            Margin = new Thickness(2, 0, 2, 0),
            HasUnevenRows = true,
            VerticalOptions = LayoutOptions.Fill,
            ItemTemplate = new DataTemplate(LoadClassMissionItemTemplate)
        };
        listViewMission.SetBinding(ListView.ItemsSourceProperty, new Binding("ClassMissions"));
        listViewMission.SetBinding(ListView.SelectedItemProperty, new Binding("selectedMission", BindingMode.TwoWay));
        listViewMission.ItemSelected += listViewMission_ItemSelected;
        missionsListGrid.Children.Add(listViewMission);

        actInd = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        actInd.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsActInd"));
        actInd.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsActInd"));
        missionsListGrid.Children.Add(actInd);

        missionsSection.Children.Add(missionsListGrid);
        rootGrid.Children.Add(missionsSection);

        imgPreview = new Image
        {
            IsVisible = false,
            Aspect = Aspect.AspectFit
        };
        Grid.SetRowSpan(imgPreview, 3);
        imgPreviewTapGes = new TapGestureRecognizer();
        imgPreviewTapGes.Tapped += imgPreviewTapGes_Tapped;
        imgPreview.GestureRecognizers.Add(imgPreviewTapGes);
        rootGrid.Children.Add(imgPreview);

        INameScope nameScope = new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("cvClasses", cvClasses);
        nameScope.RegisterName("listViewMission", listViewMission);
        Content = rootGrid;
    }
}
