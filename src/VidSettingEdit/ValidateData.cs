/*
 * Checks that a string is non-empty and made only of the ASCII digits 0 to 9.
 */
using System.Linq;

namespace VidSettingEdit
{
    public static class ValidateData
    {
        public static bool IsAllDigits(string text)
        {
            return text.Length > 0 && text.All(c => c >= '0' && c <= '9');
        }
    }
}
