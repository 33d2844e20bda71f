// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Dicom.Data
{
    // One data element: a tag, a VR and its raw little-endian value bytes.
    public class DcmElement
    {
        // Default character repertoire; Latin-1 keeps every byte as one character.
        internal static readonly Encoding TextEncoding = Encoding.GetEncoding(28591);

        private readonly DicomTag _tag;
        private readonly string _vr;
        private readonly byte[] _data;

        public DcmElement(DicomTag tag, string vr, byte[] data)
        {
            if (tag == null)
                throw new ArgumentNullException("tag");
            _tag = tag;
            _vr = string.IsNullOrEmpty(vr) ? tag.VR : vr;
            _data = data ?? new byte[0];
        }

        public DicomTag Tag
        {
            get { return _tag; }
        }

        public string VR
        {
            get { return _vr; }
        }

        public byte[] GetBytes()
        {
            return (byte[])_data.Clone();
        }

        // The whole value as text, trailing spaces and NULs trimmed; numeric values are
        // written out invariant and joined with backslashes; UN is read as text.
        public string GetValueString()
        {
            string vr = EffectiveVR;
            if (vr != "UN" && IsBinaryVR(vr))
            {
                object[] values = GetValueObjectArray();
                string[] parts = new string[values.Length];
                for (int i = 0; i < values.Length; i++)
                    parts[i] = Convert.ToString(values[i], CultureInfo.InvariantCulture);
                return string.Join("\\", parts);
            }
            return TextEncoding.GetString(_data).TrimEnd(' ', '\0');
        }

        public virtual object[] GetValueObjectArray()
        {
            string vr = EffectiveVR;
            List<object> values = new List<object>();
            switch (vr)
            {
                case "US":
                case "OW":
                    for (int i = 0; i + 2 <= _data.Length; i += 2)
                        values.Add(BitConverter.ToUInt16(_data, i));
                    break;
                case "SS":
                    // LUT Descriptor as SS: entry count and bit depth stay unsigned.
                    bool lut = _tag.Card == DicomTags.LUTDescriptor.Card;
                    for (int i = 0; i + 2 <= _data.Length; i += 2)
                    {
                        if (lut && i != 2)
                            values.Add(BitConverter.ToUInt16(_data, i));
                        else
                            values.Add(BitConverter.ToInt16(_data, i));
                    }
                    break;
                case "UL":
                case "OL":
                    for (int i = 0; i + 4 <= _data.Length; i += 4)
                        values.Add(BitConverter.ToUInt32(_data, i));
                    break;
                case "SL":
                    for (int i = 0; i + 4 <= _data.Length; i += 4)
                        values.Add(BitConverter.ToInt32(_data, i));
                    break;
                case "FL":
                case "OF":
                    for (int i = 0; i + 4 <= _data.Length; i += 4)
                        values.Add(BitConverter.ToSingle(_data, i));
                    break;
                case "FD":
                case "OD":
                    for (int i = 0; i + 8 <= _data.Length; i += 8)
                        values.Add(BitConverter.ToDouble(_data, i));
                    break;
                case "AT":
                    for (int i = 0; i + 4 <= _data.Length; i += 4)
                        values.Add(new DicomTag(BitConverter.ToUInt16(_data, i), BitConverter.ToUInt16(_data, i + 2)));
                    break;
                case "OB":
                case "UN":
                    foreach (byte b in _data)
                        values.Add(b);
                    break;
                case "SQ":
                    break;
                default:
                    foreach (string text in SplitText())
                        values.Add(ParseText(vr, text));
                    break;
            }
            return values.ToArray();
        }

        internal virtual DcmElement Clone()
        {
            return new DcmElement(_tag, _vr, _data);
        }

        // An element read as UN is decoded by its dictionary VR when the tag is known.
        internal string EffectiveVR
        {
            get { return _vr == "UN" ? _tag.VR : _vr; }
        }

        private string[] SplitText()
        {
            string text = TextEncoding.GetString(_data).TrimEnd(' ', '\0');
            if (text.Length == 0)
                return new string[0];
            return text.Split('\\');
        }

        // DS as double and IS as int; text that does not parse is kept as a string.
        private static object ParseText(string vr, string text)
        {
            if (vr == "DS")
            {
                double d;
                if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
            }
            else if (vr == "IS")
            {
                int n;
                if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                    return n;
            }
            return text;
        }

        internal static bool IsBinaryVR(string vr)
        {
            switch (vr)
            {
                case "US": case "SS": case "UL": case "SL": case "FL": case "FD": case "AT":
                case "OB": case "OW": case "OF": case "OD": case "OL": case "UN": case "SQ":
                    return true;
                default:
                    return false;
            }
        }
    }
}
