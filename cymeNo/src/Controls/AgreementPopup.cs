/*
 * Builds a modal popup in code that shows the agreement text and two tappable agreement links, and
 * closes with a boolean result. The links open web pages in the system browser while the popup
 * stays open. Only the two buttons end the popup, so the caller awaiting the popup's result gets
 * true or false from them.
 */
using CommunityToolkit.Maui.Views;
using cymeNo.Helper;

namespace cymeNo.Controls;

/// <summary>
/// 首次使用时请用户同意《用户协议》和《隐私协议》；关闭时返回 true（同意）或 false（不同意）。
/// </summary>
public class AgreementPopup : Popup
{
    public AgreementPopup()
    {
        Label labUserAgreement = new Label { Text = "《用户协议》", TextColor = Color.FromArgb("#7D87F1") };
        TapGestureRecognizer tapUserA = new TapGestureRecognizer();
        // The tap handler discards the task from Launcher.OpenAsync, so any failure to open the
        // page is not seen here.
        tapUserA.Tapped += (s, e) => Launcher.OpenAsync(FtpConstant.WebUrl + "/agreement/user.html");
        labUserAgreement.GestureRecognizers.Add(tapUserA);

        Label labPrivateAgreement = new Label { Text = "《隐私协议》", TextColor = Color.FromArgb("#7D87F1") };
        TapGestureRecognizer tapPrivateA = new TapGestureRecognizer();
        tapPrivateA.Tapped += (s, e) => Launcher.OpenAsync(FtpConstant.WebUrl + "/agreement/private.html");
        labPrivateAgreement.GestureRecognizers.Add(tapPrivateA);

        Button btnReject = new Button { Text = "不同意", BackgroundColor = Colors.LightGray, TextColor = Colors.Black };
        // Close(false) and Close(true) below are the popup's result; dismissing it any other way
        // gives the caller no boolean from these buttons.
        btnReject.Clicked += (s, e) => Close(false);
        Button btnAgree = new Button { Text = "同意", BackgroundColor = Color.FromArgb("#E8BC65") };
        btnAgree.Clicked += (s, e) => Close(true);

        // Two equal star columns with 20 units between them, so the reject and agree buttons are
        // always the same width.
        Grid buttons = new Grid { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() }, ColumnSpacing = 20 };
        buttons.Add(btnReject, 0, 0);
        buttons.Add(btnAgree, 1, 0);

        // Rows in order are the title (Auto), the agreement text (Star, so it takes whatever
        // height is left), the links (Auto) and the buttons (Auto); the children added below use
        // row indexes 0 to 3 to match.
        Grid grid = new Grid
        {
            Padding = new Thickness(20),
            RowSpacing = 10,
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        grid.Add(new Label { Text = "用户协议和隐私协议", FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = Colors.Black, HorizontalOptions = LayoutOptions.Center }, 0, 0);
        // The ScrollView lets long agreement text scroll inside the Star row, so the links and
        // buttons stay on screen.
        grid.Add(new ScrollView
        {
            Content = new Label
            {
                TextColor = Colors.Black,
                Text = "欢迎使用！在使用前请仔细阅读《用户协议》和《隐私协议》。\n\n" +
                       "为了提供练琴、调音、班级任务和练琴视频等服务，我们会在您同意后使用麦克风、相机和存储权限，并保存您的练琴记录。您可以在“我的→设置”中随时查看协议。\n\n" +
                       "点击“同意”即表示您已阅读并同意上述协议。"
            }
        }, 0, 1);
        grid.Add(new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Children = { labUserAgreement, labPrivateAgreement } }, 0, 2);
        grid.Add(buttons, 0, 3);

        Content = grid;
    }
}
