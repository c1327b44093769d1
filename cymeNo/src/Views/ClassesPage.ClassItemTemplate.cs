/*
 * Builds in code the template for each item in a list of classes: a two-column grid with a rounded
 * teacher picture on the left and the class name above the teacher name on the right. The factory
 * runs once per created item, so each item gets its own name scope and its own gesture
 * recognizers. Tapping the picture calls the page's imageTapGes_Tapped handler. Tapping the text
 * runs ClassTapedCommand from the BindingContext of the element named "cvClasses" and passes the
 * tapped item.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace cymeNo.Views;

public partial class ClassesPage : ContentPage
{


    DataTemplate LoadClassItemTemplate()
    {
        return new DataTemplate(() =>
        {
            Grid outerGrid = new Grid();
            // A fresh scope per item lets every item register the name "imageTapGes" without
            // clashing with other items or with the page.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(outerGrid, nameScope);

            TapGestureRecognizer imageTapGes = new TapGestureRecognizer();
            nameScope.RegisterName("imageTapGes", imageTapGes);
            if (imageTapGes.StyleId == null)
                imageTapGes.StyleId = "imageTapGes";

            // The Auto column fits the 38-wide border and its left margin, and the Star column
            // takes the remaining width.
            outerGrid.ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star));
            {
                Border imageBorder = new Border()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 38,
                    WidthRequest = 38,
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8,8,8,8)},
                    Margin = new Thickness(5, 0, 0, 0)
                };
                imageBorder.SetValue(Grid.ColumnProperty, 0);

                Grid imgGrid = new Grid();
                Image imgTeacherImg = new Image()
                {
                    HeightRequest = 38,
                    WidthRequest = 38,
                    Aspect = Aspect.AspectFill
                };
                imgTeacherImg.SetBinding(Image.SourceProperty, 
                    new Binding() { Path = "TeacherFullPathImgUrl" });
                // Each item has a new recognizer with its own subscription, so one tap on a
                // picture raises the page handler once.
                imageTapGes.Tapped += imageTapGes_Tapped;
                imgTeacherImg.GestureRecognizers.Add(imageTapGes);
                imgGrid.Children.Add(imgTeacherImg);
                imageBorder.Content = imgGrid;
                outerGrid.Children.Add(imageBorder);
            }

            // class name and teacher name in a Grid
            {
                Grid gradeInfo = new Grid()
                { RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star)) };
                gradeInfo.SetValue(Grid.ColumnProperty, 1);

                TapGestureRecognizer classTapGes = new TapGestureRecognizer();
                // The item's own BindingContext is the class item, so the command is taken from
                // the BindingContext of "cvClasses" instead. That element is looked up each time
                // the factory runs.
                classTapGes.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding() { Path = "BindingContext.ClassTapedCommand", Source = this.FindByName("cvClasses") });
                // Path "." passes the whole bound item as the command parameter.
                classTapGes.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                    new Binding() { Path = "." });
                gradeInfo.GestureRecognizers.Add(classTapGes);


                // The two Star rows split the height equally between the name labels.
                Label labelClassName = new Label();
                labelClassName.SetValue(Grid.RowProperty, 0);
                labelClassName.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                labelClassName.SetBinding(Label.TextProperty, new Binding() { Path = "Name" });
                Label labelTeacherName = new Label();
                labelTeacherName.SetValue(Grid.RowProperty, 1);
                labelTeacherName.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                labelTeacherName.SetBinding(Label.TextProperty, new Binding() { Path = "TeacherName" });
                gradeInfo.Children.Add(labelClassName);
                gradeInfo.Children.Add(labelTeacherName);
                outerGrid.Children.Add(gradeInfo);
            }
            return outerGrid;
        });
    }
}
