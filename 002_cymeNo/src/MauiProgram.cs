namespace cymeNo;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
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

        return builder.Build();
	}
}
