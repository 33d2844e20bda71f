/*
 * Plain holder of two bytes, an encoding kind, range and transform.
 */
namespace ApiClient
{
    internal class LutDescriptorSet
    {
        public byte FirstByte;

        public byte SecondByte;

        public ReferenceKind Encoding;

        public LutRange Range;

        public ConfigEntry Transform;
    }
}
