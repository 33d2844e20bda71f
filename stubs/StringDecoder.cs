namespace ApiClient
{
    // Stand-in for the hidden-string decoder, which is not part of this source: it decodes
    // nothing and returns its argument unchanged.
    internal static class StringDecoder
    {
        internal static string Decode(string text)
        {
            return text;
        }
    }
}
