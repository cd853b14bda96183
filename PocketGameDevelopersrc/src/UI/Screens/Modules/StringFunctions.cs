/*
 * Extension that cuts a string to maxChars and appends "...": "Hello" with 3 gives "Hel...", and
 * null gives "".
 */
namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public static class StringFunctions
    {
        public static string Truncate(this string value, int maxChars)
        {
            return value != null ? (value.Length > maxChars ? value.Substring(0, maxChars) + "..." : value) : "";
        }
    }
}
