// Stand-in for the maker's Rendario.Imaging library: an image.
using System;

namespace Rendario.Imaging
{
    /// <summary>
    /// An 8-bit grayscale image, row by row from the top.
    /// </summary>
    public class AdornedImage : IDisposable
    {
        private readonly int width;
        private readonly int height;
        private byte[] pixels;

        /// <summary>
        /// Wraps the pixels, width * height bytes; they are not copied.
        /// </summary>
        public AdornedImage(int width, int height, byte[] pixels)
        {
            this.width = width;
            this.height = height;
            this.pixels = pixels;
        }

        public int Width
        {
            get { return this.width; }
        }

        public int Height
        {
            get { return this.height; }
        }

        /// <summary>
        /// The gray values, width * height bytes; null once disposed.
        /// </summary>
        public byte[] Pixels
        {
            get { return this.pixels; }
        }

        /// <summary>
        /// Releases the pixel buffer.
        /// </summary>
        public void Dispose()
        {
            this.pixels = null;
        }
    }
}
