// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers: data sets in Implicit and Explicit VR Little Endian (PS3.5 7).
using System;
using System.IO;
using System.Text;

namespace Dicom.Data
{
    internal static class DcmDatasetCodec
    {
        private const uint UndefinedLength = 0xFFFFFFFF;

        public static DcmDataset Decode(byte[] data, DicomTransferSyntax syntax)
        {
            DcmDataset dataset = new DcmDataset(syntax);
            // Only the syntax's implicit/explicit flag is used, so every data set is read as
            // little endian, while the library also reads Explicit VR Big Endian.
            ReadElements(data, 0, data.Length, syntax.IsExplicitVR, dataset);
            return dataset;
        }

        // Sequences and items are written with undefined lengths, other values padded to even.
        // Group lengths (gggg,0000) are left out.
        public static byte[] Encode(DcmDataset dataset, DicomTransferSyntax syntax)
        {
            MemoryStream stream = new MemoryStream();
            // As in Decode, only the VR flag is used, so output is always little endian whichever
            // syntax is passed.
            WriteElements(new BinaryWriter(stream), dataset, syntax.IsExplicitVR);
            return stream.ToArray();
        }

        // Reads elements up to end, or up to an item delimitation; returns the position after.
        private static int ReadElements(byte[] b, int pos, int end, bool explicitVR, DcmDataset dataset)
        {
            while (pos < end)
            {
                DicomTag tag = new DicomTag(BitConverter.ToUInt16(b, pos), BitConverter.ToUInt16(b, pos + 2));
                pos += 4;
                if (tag.Group == 0xFFFE)
                {
                    pos += 4;
                    if (tag.Element == 0xE00D)
                        return pos;
                    throw new InvalidDataException("Unexpected " + tag + " in a data set");
                }
                string vr;
                uint length;
                if (explicitVR)
                {
                    vr = Encoding.ASCII.GetString(b, pos, 2);
                    if (IsLongVR(vr))
                    {
                        length = BitConverter.ToUInt32(b, pos + 4);
                        pos += 8;
                    }
                    else
                    {
                        length = BitConverter.ToUInt16(b, pos + 2);
                        pos += 4;
                    }
                }
                else
                {
                    vr = tag.VR;
                    length = BitConverter.ToUInt32(b, pos);
                    pos += 4;
                }
                if (vr == "SQ" || (vr == "UN" && length == UndefinedLength))
                {
                    // An undefined-length UN holds a sequence in Implicit VR (PS3.5 6.2.2).
                    DcmItemSequence sequence = new DcmItemSequence(tag);
                    pos = ReadItems(b, pos, length, explicitVR && vr == "SQ", sequence);
                    dataset.AddItem(sequence);
                    continue;
                }
                if (length == UndefinedLength)
                    throw new InvalidDataException("Encapsulated " + tag + " is not supported");
                if (pos + length > end)
                    throw new InvalidDataException("Value of " + tag + " runs past the data set");
                byte[] value = new byte[length];
                Buffer.BlockCopy(b, pos, value, 0, (int)length);
                dataset.AddItem(new DcmElement(tag, vr, value));
                pos += (int)length;
            }
            return pos;
        }

        private static int ReadItems(byte[] b, int pos, uint length, bool explicitVR, DcmItemSequence sequence)
        {
            int end = length == UndefinedLength ? b.Length : checked(pos + (int)length);
            while (pos < end)
            {
                ushort group = BitConverter.ToUInt16(b, pos);
                ushort element = BitConverter.ToUInt16(b, pos + 2);
                uint itemLength = BitConverter.ToUInt32(b, pos + 4);
                pos += 8;
                if (group == 0xFFFE && element == 0xE0DD)
                    return pos;
                if (group != 0xFFFE || element != 0xE000)
                    throw new InvalidDataException("Item expected in a sequence");
                DcmDataset item = new DcmDataset(explicitVR ? DicomTransferSyntax.ExplicitVRLittleEndian : DicomTransferSyntax.ImplicitVRLittleEndian);
                pos = ReadElements(b, pos, itemLength == UndefinedLength ? b.Length : checked(pos + (int)itemLength), explicitVR, item);
                sequence.AddSequenceItem(item);
            }
            if (length == UndefinedLength)
                throw new InvalidDataException("Sequence delimitation missing");
            return pos;
        }

        private static void WriteElements(BinaryWriter w, DcmDataset dataset, bool explicitVR)
        {
            foreach (DcmElement element in dataset.Elements)
            {
                if (element.Tag.Element == 0x0000)
                    continue;
                w.Write(element.Tag.Group);
                w.Write(element.Tag.Element);
                DcmItemSequence sequence = element as DcmItemSequence;
                if (sequence != null)
                {
                    if (explicitVR)
                        w.Write(new byte[] { (byte)'S', (byte)'Q', 0, 0 });
                    w.Write(UndefinedLength);
                    foreach (DcmItemSequenceItem item in sequence.SequenceItems)
                    {
                        WriteDelimiter(w, 0xE000, UndefinedLength);
                        if (item.Dataset != null)
                            WriteElements(w, item.Dataset, explicitVR);
                        WriteDelimiter(w, 0xE00D, 0);
                    }
                    WriteDelimiter(w, 0xE0DD, 0);
                    continue;
                }
                byte[] value = element.GetBytes();
                int length = value.Length + value.Length % 2;
                string vr = element.VR;
                if (explicitVR)
                {
                    if (!IsLongVR(vr) && length > ushort.MaxValue)
                        vr = "UN";
                    w.Write(Encoding.ASCII.GetBytes(vr));
                    if (IsLongVR(vr))
                    {
                        w.Write((ushort)0);
                        w.Write((uint)length);
                    }
                    else
                    {
                        w.Write((ushort)length);
                    }
                }
                else
                {
                    w.Write((uint)length);
                }
                w.Write(value);
                if (length != value.Length)
                    w.Write(DcmElement.IsBinaryVR(vr) || vr == "UI" ? (byte)0 : (byte)' ');
            }
        }

        private static void WriteDelimiter(BinaryWriter w, ushort element, uint length)
        {
            w.Write((ushort)0xFFFE);
            w.Write(element);
            w.Write(length);
        }

        private static bool IsLongVR(string vr)
        {
            switch (vr)
            {
                case "OB": case "OD": case "OF": case "OL": case "OV": case "OW":
                case "SQ": case "SV": case "UC": case "UN": case "UR": case "UT": case "UV":
                    return true;
                default:
                    return false;
            }
        }
    }
}
