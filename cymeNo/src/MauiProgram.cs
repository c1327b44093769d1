/*
 * Configures and builds the MAUI app: it registers the App class, the community toolkit with its
 * media element, and three fonts under their XAML aliases, then fills the dependency container.
 * One UserViewModel and one MusicXML serializer are shared app-wide, while each page type is
 * transient.
 */
using System.Xml.Serialization;
using CommunityToolkit.Maui;
using cymeNo.ViewModels;
using cymeNo.Views;

namespace cymeNo;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.UseMauiCommunityToolkitMediaElement()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				// The second argument is the alias that XAML FontFamily values must use, not the
				// file name.
				fonts.AddFont("zSign004.ttf", "zSign004");
			})
			.ConfigureMauiHandlers(handlers =>
			{
			});

		// 所有页面共用一个用户（登录状态）；乐谱按 MusicXML score-partwise 反序列化
		builder.Services.AddSingleton<UserViewModel>();
		// The serializer instance is built here once, and every consumer resolving XmlSerializer
		// gets this same object.
		builder.Services.AddSingleton(new XmlSerializer(typeof(MusicXmlSchema.ScorePartwise)));

		// Transient means each resolution creates a new page, so page state is lost between
		// navigations unless it lives in the singleton UserViewModel.
		builder.Services.AddTransient<MainPage>();
		builder.Services.AddTransient<PrivateScoresPage>();
		builder.Services.AddTransient<ClassesPage>();
		builder.Services.AddTransient<MyPage>();
		builder.Services.AddTransient<ScorePage>();
		builder.Services.AddTransient<LoginPage>();
		builder.Services.AddTransient<RegisterPage>();
		builder.Services.AddTransient<FindPswPage>();
		builder.Services.AddTransient<ModifyUserPage>();
		builder.Services.AddTransient<ModifyPSWPage>();
		builder.Services.AddTransient<SettingPage>();
		builder.Services.AddTransient<UserManualPage>();
		builder.Services.AddTransient<JoinClassPage>();
		builder.Services.AddTransient<ClassMissionsPage>();
		builder.Services.AddTransient<ClassUsersPage>();
		builder.Services.AddTransient<ToolsPage>();
		builder.Services.AddTransient<CreateMissionPage>();
		builder.Services.AddTransient<UserVideoPage>();
		builder.Services.AddTransient<UserVideoReviewPage>();
		builder.Services.AddTransient<SelectUserVideoPage>();
		builder.Services.AddTransient<BuyVipCardPage>();

        // Registrations must come before Build, because the service collection is fixed once the
        // app is built.
        return builder.Build();
	}
}
