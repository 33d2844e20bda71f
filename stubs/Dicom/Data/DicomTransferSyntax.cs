// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
namespace Dicom.Data
{
    public class DicomTransferSyntax
    {
        /// <summary>
        /// Only these two syntaxes exist here, so Lookup gives null for others the library defines,
        /// such as Explicit VR Big Endian.
        /// </summary>
        public static readonly DicomTransferSyntax ImplicitVRLittleEndian = new DicomTransferSyntax(DicomUID.ImplicitVRLittleEndian, false);
        public static readonly DicomTransferSyntax ExplicitVRLittleEndian = new DicomTransferSyntax(DicomUID.ExplicitVRLittleEndian, true);

        private readonly DicomUID _uid;
        private readonly bool _explicitVR;

        private DicomTransferSyntax(DicomUID uid, bool explicitVR)
        {
            _uid = uid;
            _explicitVR = explicitVR;
        }

        public DicomUID UID
        {
            get { return _uid; }
        }

        public bool IsExplicitVR
        {
            get { return _explicitVR; }
        }

        // One of the supported syntaxes, or null.
        public static DicomTransferSyntax Lookup(DicomUID uid)
        {
            if (uid == ImplicitVRLittleEndian.UID)
                return ImplicitVRLittleEndian;
            if (uid == ExplicitVRLittleEndian.UID)
                return ExplicitVRLittleEndian;
            return null;
        }

        public static DicomTransferSyntax Lookup(string uid)
        {
            return Lookup(DicomUID.Lookup(uid));
        }

        public override string ToString()
        {
            return _uid.Description;
        }
    }
}
