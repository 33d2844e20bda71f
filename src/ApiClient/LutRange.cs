namespace ApiClient
{
    /// <summary>
    /// Field type of LutDescriptorSet.Range; nothing reads it.
    /// </summary>
    internal sealed class LutRange
    {
    }
}
