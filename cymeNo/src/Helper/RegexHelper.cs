using System.Text.RegularExpressions;

namespace cymeNo.Helper
{
    public static class RegexHelper
    {
        /// <summary>
        /// A mainland China mobile number without country code: 11 digits starting with 13-19.
        /// Null gives false.
        /// </summary>
        public static bool IsPhone(string value)
        {
            if (value == null)
                return false;
            return Regex.IsMatch(value, @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// An e-mail address of the form name@domain.tld. Null gives false.
        /// </summary>
        public static bool IsEmail(string value)
        {
            if (value == null)
                return false;
            return Regex.IsMatch(value, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }
    }
}
