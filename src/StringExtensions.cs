using System.Linq;

namespace QuaraNo.Cms.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces each character that is not a letter or digit with the given one.
        /// </summary>
        public static string LettersDigitsOnly(this string value, char replacement)
        {
            return new string(value.Select(c => char.IsLetterOrDigit(c) ? c : replacement).ToArray());
        }
    }
}
