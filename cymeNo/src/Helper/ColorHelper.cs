/*
 * Parses a color string into a MAUI Color, adding a leading '#' when missing, and returns null for
 * null or empty input or when parsing throws.
 */
using System;
using Microsoft.Maui.Graphics;

namespace cymeNo.Helper
{
    public static class ColorHelper
    {
        public static Color GetColorFromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                char firstChar = value[0];
                return Color.FromArgb(firstChar.Equals('#') ? value : "#" + value);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
