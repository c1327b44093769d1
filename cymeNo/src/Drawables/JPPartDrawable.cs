/*
 * Holds one MusicXML part, together with the colour and font it is drawn in, as an IDrawable for a
 * MAUI graphics view.
 */
using Microsoft.Maui.Graphics;
using MusicXmlSchema;

namespace cymeNo.Drawables;
class JPPartDrawable : IDrawable
{
    ScorePartwisePart scorePartwisePart;
    public Color color;
    public Microsoft.Maui.Graphics.Font font;
    public JPPartDrawable(ScorePartwisePart part, Color c, Microsoft.Maui.Graphics.Font f)
    {
        scorePartwisePart = part;
        color = c;
        font = f;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
    }


}
