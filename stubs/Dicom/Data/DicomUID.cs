// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;

namespace Dicom.Data
{
    public class DicomUID
    {
        // Known UIDs by value; must stay declared before the fields below.
        private static readonly Dictionary<string, DicomUID> _known = new Dictionary<string, DicomUID>();

        /// <summary>
        /// Only these UIDs are registered, whereas the library knows the UIDs of the PS3.6
        /// registry, so any other standard UID, such as Explicit VR Big Endian, comes back from
        /// Lookup as a new instance described as Unknown UID.
        /// </summary>
        public static readonly DicomUID VerificationSOPClass = Register("1.2.840.10008.1.1", "Verification SOP Class");
        public static readonly DicomUID ImplicitVRLittleEndian = Register("1.2.840.10008.1.2", "Implicit VR Little Endian");
        public static readonly DicomUID ExplicitVRLittleEndian = Register("1.2.840.10008.1.2.1", "Explicit VR Little Endian");
        public static readonly DicomUID BasicFilmSessionSOPClass = Register("1.2.840.10008.5.1.1.1", "Basic Film Session SOP Class");
        public static readonly DicomUID BasicFilmBoxSOPClass = Register("1.2.840.10008.5.1.1.2", "Basic Film Box SOP Class");
        public static readonly DicomUID BasicGrayscaleImageBoxSOPClass = Register("1.2.840.10008.5.1.1.4", "Basic Grayscale Image Box SOP Class");
        public static readonly DicomUID BasicColorImageBoxSOPClass = Register("1.2.840.10008.5.1.1.4.1", "Basic Color Image Box SOP Class");
        public static readonly DicomUID BasicGrayscalePrintManagementMetaSOPClass = Register("1.2.840.10008.5.1.1.9", "Basic Grayscale Print Management Meta SOP Class");
        public static readonly DicomUID BasicAnnotationBoxSOPClass = Register("1.2.840.10008.5.1.1.15", "Basic Annotation Box SOP Class");
        public static readonly DicomUID PrinterSOPClass = Register("1.2.840.10008.5.1.1.16", "Printer SOP Class");
        public static readonly DicomUID PrinterSOPInstance = Register("1.2.840.10008.5.1.1.17", "Printer SOP Instance");
        public static readonly DicomUID BasicColorPrintManagementMetaSOPClass = Register("1.2.840.10008.5.1.1.18", "Basic Color Print Management Meta SOP Class");
        public static readonly DicomUID PresentationLUTSOPClass = Register("1.2.840.10008.5.1.1.23", "Presentation LUT SOP Class");

        private readonly string _uid;
        private readonly string _description;

        public DicomUID(string uid, string description)
        {
            _uid = uid;
            _description = description;
        }

        public string UID
        {
            get { return _uid; }
        }

        public string Description
        {
            get { return _description; }
        }

        // The known instance for a UID value, or a new one described as unknown.
        public static DicomUID Lookup(string uid)
        {
            if (uid == null)
                return null;
            uid = uid.Trim(' ', '\0');
            DicomUID known;
            if (_known.TryGetValue(uid, out known))
                return known;
            return new DicomUID(uid, "Unknown UID");
        }

        // A new UID under the 2.25 root: the decimal value of a random 128-bit UUID.
        public static DicomUID Generate()
        {
            string hex = Guid.NewGuid().ToString("N");
            BigInteger value = BigInteger.Parse("0" + hex, NumberStyles.AllowHexSpecifier);
            return new DicomUID("2.25." + value.ToString(CultureInfo.InvariantCulture), "Generated UID");
        }

        private static DicomUID Register(string uid, string description)
        {
            DicomUID value = new DicomUID(uid, description);
            _known[uid] = value;
            return value;
        }

        public override bool Equals(object obj)
        {
            DicomUID other = obj as DicomUID;
            return !ReferenceEquals(other, null) && string.Equals(_uid, other._uid, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return _uid == null ? 0 : _uid.GetHashCode();
        }

        public static bool operator ==(DicomUID a, DicomUID b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return string.Equals(a._uid, b._uid, StringComparison.Ordinal);
        }

        public static bool operator !=(DicomUID a, DicomUID b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return _uid;
        }
    }
}
