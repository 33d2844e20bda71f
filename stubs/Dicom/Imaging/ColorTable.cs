// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Dicom.Imaging
{
    public static class ColorTable
    {
        // 256 grays from black to white.
        public static readonly Color[] Monochrome2 = Grays();

        // Sets the palette of an indexed bitmap from the table.
        public static void Apply(Bitmap bitmap, Color[] lut)
        {
            ColorPalette palette = bitmap.Palette;
            int count = System.Math.Min(palette.Entries.Length, lut.Length);
            for (int i = 0; i < count; i++)
                palette.Entries[i] = lut[i];
            bitmap.Palette = palette;
        }

        // Reads 256 red, 256 green and 256 blue bytes; null when the file is missing or
        // is not 768 bytes long.
        public static Color[] LoadLUT(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            byte[] data = File.ReadAllBytes(file);
            if (data.Length != 768)
                return null;
            Color[] lut = new Color[256];
            for (int i = 0; i < 256; i++)
                lut[i] = Color.FromArgb(data[i], data[256 + i], data[512 + i]);
            return lut;
        }

        private static Color[] Grays()
        {
            Color[] lut = new Color[256];
            for (int i = 0; i < 256; i++)
            {
                lut[i] = Color.FromArgb(i, i, i);
            }
            return lut;
        }
    }
}
