// Stand-in for the obfuscator's hidden-string table, which is not part of this source.
// It never returns the hidden text: each method gives its own letter followed by the id,
// so Module.q<string>(2158607656u) is "q2158607656".
internal static class Module
{
    internal static T p<T>(uint id) { return Placeholder<T>("p", id); }

    internal static T q<T>(uint id) { return Placeholder<T>("q", id); }

    internal static T r<T>(uint id) { return Placeholder<T>("r", id); }

    internal static T s<T>(uint id) { return Placeholder<T>("s", id); }

    internal static T t<T>(uint id) { return Placeholder<T>("t", id); }

    private static T Placeholder<T>(string letter, uint id)
    {
        return (T)(object)(letter + id.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
