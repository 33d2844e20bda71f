namespace ApiClient
{
    /// <summary>
    /// How a presentation LUT maps values: not at all, by a named shape, or by a LUT table.
    /// </summary>
    public enum ReferenceKind
    {
        None,
        Shape,
        LUTData
    }
}
