/*
 * Subclass of the MAUI Image control that adds no members.
 */
namespace cymeNo
{
    public class GIFImage : Image
    {
    }
}
