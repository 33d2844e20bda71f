// Stand-in for the AForge.NET Gaussian sharpen filter, which cannot be used here.
// Written from its callers: new GaussianSharpen(4d, sharpness + 3).ApplyInPlace(bitmap).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// Sharpens with the kernel 2 * identity - normalized Gaussian (size x size, given sigma),
    /// so the kernel sums to 1. Works on 8 bpp indexed (palette kept), 24 bpp and 32 bpp images;
    /// alpha is left alone.
    /// </summary>
    public class GaussianSharpen
    {
        private readonly double[] _weights;

        public GaussianSharpen(double sigma, int size)
        {
            if (size % 2 == 0)
            {
                size++;
            }
            size = Math.Max(3, Math.Min(21, size));
            sigma = Math.Max(0.1, sigma);

            // The 2-D Gaussian is the product of two 1-D ones, so the blur part of the kernel
            // is applied as two 1-D passes and the result is 2 * pixel - blur.
            int radius = size / 2;
            _weights = new double[size];
            double sum = 0;
            for (int i = 0; i < size; i++)
            {
                int d = i - radius;
                _weights[i] = Math.Exp(-(d * d) / (2 * sigma * sigma));
                sum += _weights[i];
            }
            for (int i = 0; i < size; i++)
            {
                _weights[i] /= sum;
            }
        }

        public void ApplyInPlace(Bitmap image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            PixelFormat format = image.PixelFormat;
            int bytesPerPixel;
            int channels;
            if (format == PixelFormat.Format8bppIndexed)
            {
                bytesPerPixel = 1;
                channels = 1;
            }
            else if (format == PixelFormat.Format24bppRgb)
            {
                bytesPerPixel = 3;
                channels = 3;
            }
            else if (format == PixelFormat.Format32bppRgb || format == PixelFormat.Format32bppArgb
                || format == PixelFormat.Format32bppPArgb)
            {
                bytesPerPixel = 4;
                channels = 3;
            }
            else
            {
                throw new ArgumentException("Only 8 bpp indexed, 24 bpp and 32 bpp images are supported.", "image");
            }

            int width = image.Width;
            int height = image.Height;
            int rowLength = width * bytesPerPixel;
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, format);
            try
            {
                byte[] pixels = new byte[rowLength * height];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(RowStart(data, y), pixels, y * rowLength, rowLength);
                }

                Sharpen(pixels, width, height, bytesPerPixel, channels);

                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(pixels, y * rowLength, RowStart(data, y), rowLength);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
        }

        private static IntPtr RowStart(BitmapData data, int y)
        {
            return new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride);
        }

        private void Sharpen(byte[] pixels, int width, int height, int bytesPerPixel, int channels)
        {
            int radius = _weights.Length / 2;
            double[] horizontal = new double[width * height];
            double[] blurred = new double[width * height];

            for (int c = 0; c < channels; c++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        double sum = 0;
                        for (int k = -radius; k <= radius; k++)
                        {
                            int sx = Clamp(x + k, width - 1);
                            sum += _weights[k + radius] * pixels[(y * width + sx) * bytesPerPixel + c];
                        }
                        horizontal[y * width + x] = sum;
                    }
                }

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        double sum = 0;
                        for (int k = -radius; k <= radius; k++)
                        {
                            int sy = Clamp(y + k, height - 1);
                            sum += _weights[k + radius] * horizontal[sy * width + x];
                        }
                        blurred[y * width + x] = sum;
                    }
                }

                for (int i = 0; i < width * height; i++)
                {
                    int offset = i * bytesPerPixel + c;
                    double value = Math.Round(2.0 * pixels[offset] - blurred[i]);
                    pixels[offset] = (byte)Math.Max(0, Math.Min(255, value));
                }
            }
        }

        private static int Clamp(int value, int max)
        {
            return value < 0 ? 0 : (value > max ? max : value);
        }
    }
}
