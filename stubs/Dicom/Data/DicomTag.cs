// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
namespace Dicom.Data
{
    public class DicomTag
    {
        private readonly ushort _group;
        private readonly ushort _element;

        public DicomTag(ushort group, ushort element)
        {
            _group = group;
            _element = element;
        }

        public ushort Group
        {
            get { return _group; }
        }

        public ushort Element
        {
            get { return _element; }
        }

        public uint Card
        {
            get { return ((uint)_group << 16) | _element; }
        }

        // Value representation from the data dictionary ("UN" when the tag is not known).
        public string VR
        {
            get { return DicomTags.LookupVR(this); }
        }

        public override bool Equals(object obj)
        {
            DicomTag other = obj as DicomTag;
            return !ReferenceEquals(other, null) && other.Card == Card;
        }

        public override int GetHashCode()
        {
            return (int)Card;
        }

        public static bool operator ==(DicomTag a, DicomTag b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Card == b.Card;
        }

        public static bool operator !=(DicomTag a, DicomTag b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("({0:X4},{1:X4})", _group, _element);
        }
    }
}
