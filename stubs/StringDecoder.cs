// Stand-in for the hidden-string decoder, which is not part of this source: it decodes nothing
// and returns its argument unchanged.
namespace ApiClient
{
    internal static class StringDecoder
    {
        internal static string Decode(string text)
        {
            return text;
        }
    }
}
