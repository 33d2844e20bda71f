// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dicom.Data
{
    // A set of data elements kept sorted by tag.
    public class DcmDataset
    {
        private readonly DicomTransferSyntax _syntax;
        private readonly SortedList<uint, DcmElement> _elements = new SortedList<uint, DcmElement>();

        public DcmDataset()
            : this(DicomTransferSyntax.ImplicitVRLittleEndian)
        {
        }

        public DcmDataset(DicomTransferSyntax syntax)
        {
            _syntax = syntax ?? DicomTransferSyntax.ImplicitVRLittleEndian;
        }

        public IEnumerable<DcmElement> Elements
        {
            get { return _elements.Values; }
        }

        public bool Contains(DicomTag tag)
        {
            return tag != null && _elements.ContainsKey(tag.Card);
        }

        public DcmElement GetElement(DicomTag tag)
        {
            DcmElement element;
            if (tag != null && _elements.TryGetValue(tag.Card, out element))
                return element;
            return null;
        }

        public DcmItemSequence GetSQ(DicomTag tag)
        {
            return GetElement(tag) as DcmItemSequence;
        }

        // Adds or replaces a raw element.
        public void AddItem(DcmElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            _elements[element.Tag.Card] = element;
        }

        public void Remove(DicomTag tag)
        {
            if (tag != null)
                _elements.Remove(tag.Card);
        }

        // Copies every element of other into this dataset, replacing existing ones.
        public void Merge(DcmDataset other)
        {
            if (other == null)
                return;
            foreach (DcmElement element in other.Elements)
                AddItem(element.Clone());
        }

        public DcmDataset Clone()
        {
            DcmDataset copy = new DcmDataset(_syntax);
            copy.Merge(this);
            return copy;
        }

        public bool AddElementWithValue(DicomTag tag, ushort value)
        {
            string vr = tag.VR;
            // Tags missing from this stub's short table come back as UN, so a fallback VR is
            // picked here; the library takes the standard VR from its full data dictionary.
            if (vr == "UN")
                vr = "US";
            return AddNumbers(tag, vr, new double[] { value }, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool AddElementWithValue(DicomTag tag, double value)
        {
            string vr = tag.VR;
            if (vr == "UN")
                vr = "DS";
            return AddNumbers(tag, vr, new double[] { value }, FormatDS(value));
        }

        public bool AddElementWithValue(DicomTag tag, string value)
        {
            string vr = tag.VR;
            if (vr == "UN")
                vr = "UT";
            value = value ?? string.Empty;
            if (vr == "SQ")
                return false;
            if (IsNumericVR(vr) || vr == "IS" || vr == "DS")
            {
                string trimmed = value.Trim(' ', '\0');
                string[] parts = trimmed.Length == 0 ? new string[0] : trimmed.Split('\\');
                double[] numbers = new double[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                        return false;
                }
                if (vr == "DS")
                    return AddText(tag, vr, trimmed);
                return AddNumbers(tag, vr, numbers, null);
            }
            if (DcmElement.IsBinaryVR(vr))
                return false;
            return AddText(tag, vr, value);
        }

        public string GetString(DicomTag tag, string defaultValue)
        {
            DcmElement element = GetElement(tag);
            if (element == null || element is DcmItemSequence)
                return defaultValue;
            string text;
            if (IsNumericVR(element.EffectiveVR))
            {
                object[] values = element.GetValueObjectArray();
                text = values.Length == 0 ? null : Convert.ToString(values[0], CultureInfo.InvariantCulture);
            }
            else
            {
                text = element.GetValueString();
            }
            return string.IsNullOrEmpty(text) ? defaultValue : text;
        }

        public ushort GetUInt16(DicomTag tag, ushort defaultValue)
        {
            double value;
            if (!TryGetFirstNumber(tag, out value) || value < ushort.MinValue || value > ushort.MaxValue)
                return defaultValue;
            return (ushort)Math.Round(value);
        }

        public double GetDouble(DicomTag tag, double defaultValue)
        {
            double value;
            return TryGetFirstNumber(tag, out value) ? value : defaultValue;
        }

        private bool TryGetFirstNumber(DicomTag tag, out double value)
        {
            value = 0;
            DcmElement element = GetElement(tag);
            if (element == null || element is DcmItemSequence)
                return false;
            object[] values = element.GetValueObjectArray();
            if (values.Length == 0)
                return false;
            object first = values[0];
            string text = first as string;
            if (text != null)
                return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            if (first is DicomTag)
                return false;
            value = Convert.ToDouble(first, CultureInfo.InvariantCulture);
            return true;
        }

        // Stores numbers under a VR: binary for numeric VRs, text for IS/DS and string VRs.
        private bool AddNumbers(DicomTag tag, string vr, double[] numbers, string text)
        {
            if (vr == "SQ")
                return false;
            bool floating = vr == "FL" || vr == "FD" || vr == "OF" || vr == "OD";
            if (!floating && Array.Exists(numbers, d => double.IsNaN(d) || double.IsInfinity(d)))
                return false;
            if (vr == "DS" || vr == "IS" || !DcmElement.IsBinaryVR(vr))
            {
                if (vr == "IS" || text == null)
                {
                    string[] parts = new string[numbers.Length];
                    for (int i = 0; i < numbers.Length; i++)
                        parts[i] = vr == "IS"
                            ? Math.Round(numbers[i]).ToString(CultureInfo.InvariantCulture)
                            : FormatDS(numbers[i]);
                    text = string.Join("\\", parts);
                }
                return AddText(tag, vr, text);
            }
            int size = ValueSize(vr);
            if (size == 0)
                return false;
            byte[] data = new byte[numbers.Length * size];
            for (int i = 0; i < numbers.Length; i++)
            {
                byte[] bytes = EncodeNumber(vr, numbers[i]);
                if (bytes == null)
                    return false;
                Buffer.BlockCopy(bytes, 0, data, i * size, size);
            }
            // Every value is kept as a plain DcmElement holding raw bytes, whereas the library
            // builds a typed element class for each VR.
            AddItem(new DcmElement(tag, vr, data));
            return true;
        }

        private bool AddText(DicomTag tag, string vr, string text)
        {
            byte[] raw = DcmElement.TextEncoding.GetBytes(text);
            byte[] data = raw;
            if (raw.Length % 2 != 0)
            {
                data = new byte[raw.Length + 1];
                Buffer.BlockCopy(raw, 0, data, 0, raw.Length);
                data[raw.Length] = vr == "UI" ? (byte)0 : (byte)' ';
            }
            AddItem(new DcmElement(tag, vr, data));
            return true;
        }

        private static bool IsNumericVR(string vr)
        {
            return ValueSize(vr) != 0;
        }

        private static int ValueSize(string vr)
        {
            switch (vr)
            {
                case "OB":
                    return 1;
                case "US": case "SS": case "OW":
                    return 2;
                case "UL": case "SL": case "FL": case "OF": case "OL":
                    return 4;
                case "FD": case "OD":
                    return 8;
                default:
                    return 0;
            }
        }

        // Little-endian bytes of one value, or null when it does not fit the VR.
        private static byte[] EncodeNumber(string vr, double value)
        {
            switch (vr)
            {
                case "FL": case "OF":
                    return BitConverter.GetBytes((float)value);
                case "FD": case "OD":
                    return BitConverter.GetBytes(value);
            }
            double n = Math.Round(value);
            switch (vr)
            {
                case "OB":
                    return n < byte.MinValue || n > byte.MaxValue ? null : new byte[] { (byte)n };
                case "US": case "OW":
                    return n < ushort.MinValue || n > ushort.MaxValue ? null : BitConverter.GetBytes((ushort)n);
                case "SS":
                    return n < short.MinValue || n > short.MaxValue ? null : BitConverter.GetBytes((short)n);
                case "UL": case "OL":
                    return n < uint.MinValue || n > uint.MaxValue ? null : BitConverter.GetBytes((uint)n);
                case "SL":
                    return n < int.MinValue || n > int.MaxValue ? null : BitConverter.GetBytes((int)n);
                default:
                    return null;
            }
        }

        // Decimal string of at most 16 characters, invariant culture.
        private static string FormatDS(double value)
        {
            for (int digits = 15; digits > 0; digits--)
            {
                string text = value.ToString("G" + digits, CultureInfo.InvariantCulture);
                if (text.Length <= 16)
                    return text;
            }
            return value.ToString("G1", CultureInfo.InvariantCulture);
        }
    }
}
