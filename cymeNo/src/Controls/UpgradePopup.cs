/*
 * Downloads an install package and hands it to the system to open. The constructor builds a label,
 * a progress bar and a hidden close button, then starts the download at once. The download streams
 * the response to a cache file while posting progress to the UI thread. Afterwards it asks the
 * system to open the file and closes itself. On any failure the error text is shown and the close
 * button appears, since the popup offers no other way to close.
 */
using CommunityToolkit.Maui.Views;
using cymeNo.Helper;

namespace cymeNo.Controls;

/// <summary>
/// 下载新版本安装包（FtpConstant.FileUrl + filePath）并打开安装；出错时显示原因并可关闭。
/// </summary>
public class UpgradePopup : Popup
{
    Label labTip;
    ProgressBar progressBar;
    Button btnClose;

    public UpgradePopup(string filePath)
    {
        labTip = new Label { Text = "正在下载新版本...", TextColor = Colors.Black };
        progressBar = new ProgressBar { ProgressColor = Color.FromArgb("#E8BC65") };
        btnClose = new Button { Text = "关闭", BackgroundColor = Color.FromArgb("#E8BC65"), IsVisible = false };
        btnClose.Clicked += (s, e) => Close();
        Content = new VerticalStackLayout { Padding = new Thickness(20, 10), Spacing = 10, Children = { labTip, progressBar, btnClose } };

        // Download is async void and is not awaited, so the constructor returns at once and every
        // error has to be handled inside Download itself.
        Download(filePath);
    }

    private async void Download(string filePath)
    {
        try
        {
            // Only the last segment of filePath is kept, so "/apk/kk.apk" becomes
            // CacheDirectory/kk.apk; File.Create below overwrites any earlier file of that name.
            string fullpath = Path.Combine(FileSystem.Current.CacheDirectory, Path.GetFileName(filePath));
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.GetAsync(FtpConstant.FileUrl + filePath, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                // Without a Content-Length header, total is 0 and the progress bar stays where it
                // is for the whole download.
                long total = response.Content.Headers.ContentLength ?? 0;
                using (Stream input = await response.Content.ReadAsStreamAsync())
                using (FileStream output = File.Create(fullpath))
                {
                    byte[] buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await input.ReadAsync(buffer)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read));
                        done += read;
                        if (total > 0)
                        {
                            // For example, with 163840 bytes done out of 327680, progress is 0.5.
                            double progress = (double)done / total;
                            // The progress value is copied into a local before the lambda, and the
                            // update runs on the main thread because await continuations may
                            // resume elsewhere.
                            MainThread.BeginInvokeOnMainThread(() => progressBar.Progress = progress);
                        }
                    }
                }
            }
            // This line is reached only after both streams are disposed, so the file is complete
            // and closed before it is handed to the installer.
            MainThread.BeginInvokeOnMainThread(() => labTip.Text = "下载完成，正在安装...");
            await Launcher.OpenAsync(new OpenFileRequest("安装新版本", new ReadOnlyFile(fullpath)));
            // Close runs after the system has been asked to open the file, not after the
            // installation finishes.
            Close();
        }
        catch (Exception ex)
        {
            // This catches HTTP status errors, network and file errors, and launcher failures
            // alike; the popup stays open until the user taps the now-visible close button.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                labTip.Text = "下载失败：" + ex.Message;
                btnClose.IsVisible = true;
            });
        }
    }
}
