using Microsoft.Maui.Graphics;

namespace cymeNo.Drawables;

/// <summary>
/// Draws a notice (a countdown number or a practice summary, lines split by "\r\n") centred in the view;
/// the page fades the view in or out.
/// </summary>
public class FadeNoticeDrawable : IDrawable
{
    private string notice;
    private float fontsize;
    private Color color;
    private Microsoft.Maui.Graphics.Font font;

    public FadeNoticeDrawable(string s, float fs, Color c, Microsoft.Maui.Graphics.Font f)
    {
        notice = s;
        fontsize = fs;
        color = c;
        font = f;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        if (string.IsNullOrEmpty(notice)) return;
        canvas.Font = font;
        canvas.FontSize = fontsize;
        canvas.FontColor = color;
        string[] lines = notice.Replace("\r\n", "\n").Split('\n');
        float lineHeight = fontsize * 1.2f;
        float y = dirtyRect.Y + (dirtyRect.Height - lineHeight * lines.Length) / 2;
        foreach (string line in lines)
        {
            canvas.DrawString(line, dirtyRect.X, y, dirtyRect.Width, lineHeight, HorizontalAlignment.Center, VerticalAlignment.Center);
            y += lineHeight;
        }
    }
}
