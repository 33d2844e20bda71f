namespace ApiClient
{
    /// <summary>
    /// No translations ship, so every text is shown as written.
    /// </summary>
    internal static class Localization
    {
        public static string Translate(string text)
        {
            return text;
        }
    }
}
