// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System;

namespace Dicom.Data
{
    // Native (uncompressed) pixel data of a dataset, frame by frame.
    public class DcmPixelData
    {
        private readonly int _rows;
        private readonly int _columns;
        private readonly int _samplesPerPixel;
        private readonly int _bitsAllocated;
        private readonly int _bitsStored;
        private readonly int _planarConfiguration;
        private readonly int _pixelRepresentation;
        private readonly byte[] _data;

        public DcmPixelData(DcmDataset dataset)
        {
            if (dataset == null)
                throw new ArgumentNullException("dataset");
            _rows = dataset.GetUInt16(DicomTags.Rows, 0);
            _columns = dataset.GetUInt16(DicomTags.Columns, 0);
            _samplesPerPixel = dataset.GetUInt16(DicomTags.SamplesPerPixel, 1);
            _bitsAllocated = dataset.GetUInt16(DicomTags.BitsAllocated, 8);
            _bitsStored = dataset.GetUInt16(DicomTags.BitsStored, (ushort)_bitsAllocated);
            _planarConfiguration = dataset.GetUInt16(DicomTags.PlanarConfiguration, 0);
            _pixelRepresentation = dataset.GetUInt16(DicomTags.PixelRepresentation, 0);
            DcmElement element = dataset.GetElement(DicomTags.PixelData);
            // Pixel Data held as a sequence of items (encapsulated, compressed frames) gives no
            // bytes here, so every GetFrameData call returns null for it, whereas the library
            // reads encapsulated frames.
            _data = element == null || element is DcmItemSequence ? new byte[0] : element.GetBytes();
        }

        public int ImageWidth
        {
            get { return _columns; }
        }

        public int ImageHeight
        {
            get { return _rows; }
        }

        public int SamplesPerPixel
        {
            get { return _samplesPerPixel; }
        }

        public int BitsAllocated
        {
            get { return _bitsAllocated; }
        }

        public int BitsStored
        {
            get { return _bitsStored; }
        }

        // Raw bytes of one frame, or null when the frame is not all there.
        public byte[] GetFrameDataU8(int frame)
        {
            long size = FrameSize;
            long start = frame * size;
            if (frame < 0 || size <= 0 || start + size > _data.LongLength)
                return null;
            byte[] result = new byte[size];
            Array.Copy(_data, start, result, 0, size);
            return result;
        }

        // One value per sample: 16-bit samples as stored, 8-bit samples widened.
        public ushort[] GetFrameDataU16(int frame)
        {
            byte[] bytes = GetFrameDataU8(frame);
            if (bytes == null)
                return null;
            if (_bitsAllocated <= 8)
            {
                ushort[] wide = new ushort[bytes.Length];
                for (int i = 0; i < bytes.Length; i++)
                    wide[i] = bytes[i];
                return wide;
            }
            ushort[] result = new ushort[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, result, 0, result.Length * 2);
            return result;
        }

        // With three samples one int per pixel, 0x00RRGGBB; otherwise one int per sample,
        // sign-extended from BitsStored when PixelRepresentation is 1.
        public int[] GetFrameDataS32(int frame)
        {
            ushort[] samples = GetFrameDataU16(frame);
            if (samples == null)
                return null;
            if (_samplesPerPixel == 3)
            {
                int pixels = _rows * _columns;
                int shift = _bitsAllocated > 8 ? _bitsAllocated - 8 : 0;
                int[] rgb = new int[pixels];
                for (int i = 0; i < pixels; i++)
                {
                    int r, g, b;
                    if (_planarConfiguration == 1)
                    {
                        r = samples[i];
                        g = samples[pixels + i];
                        b = samples[2 * pixels + i];
                    }
                    else
                    {
                        r = samples[3 * i];
                        g = samples[3 * i + 1];
                        b = samples[3 * i + 2];
                    }
                    rgb[i] = (((r >> shift) & 0xFF) << 16) | (((g >> shift) & 0xFF) << 8) | ((b >> shift) & 0xFF);
                }
                return rgb;
            }
            int[] result = new int[samples.Length];
            int bits = _bitsStored > 0 && _bitsStored < 32 ? _bitsStored : _bitsAllocated;
            for (int i = 0; i < samples.Length; i++)
            {
                int value = samples[i];
                if (_pixelRepresentation == 1 && bits < 32)
                    value = (value << (32 - bits)) >> (32 - bits);
                result[i] = value;
            }
            return result;
        }

        private long FrameSize
        {
            get { return ((long)_rows * _columns * _samplesPerPixel * _bitsAllocated + 7) / 8; }
        }
    }
}
