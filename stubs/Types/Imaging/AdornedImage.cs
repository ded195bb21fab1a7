// Stand-in for the maker's Rendario.Imaging library: an image with its metadata.
using System;
using System.Collections.Generic;

namespace Rendario.Imaging
{
    /// <summary>
    /// An 8-bit grayscale image, row by row from the top, with text metadata.
    /// </summary>
    public class AdornedImage : IDisposable
    {
        private readonly int width;
        private readonly int height;
        private readonly IDictionary<string, string> metadata;
        private byte[] pixels;

        /// <summary>
        /// Wraps the pixels, which must hold exactly width * height bytes; they are not copied.
        /// </summary>
        public AdornedImage(int width, int height, byte[] pixels)
        {
            if (width <= 0)
            {
                throw new ArgumentException("The width must be positive.", "width");
            }

            if (height <= 0)
            {
                throw new ArgumentException("The height must be positive.", "height");
            }

            if (pixels == null)
            {
                throw new ArgumentNullException("pixels");
            }

            if (pixels.LongLength != (long)width * height)
            {
                throw new ArgumentException(
                    string.Format("Expected {0} pixels for {1}x{2}, got {3}.", (long)width * height, width, height, pixels.LongLength),
                    "pixels");
            }

            this.width = width;
            this.height = height;
            this.pixels = pixels;
            this.metadata = new Dictionary<string, string>();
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
        /// Named metadata values; empty to start.
        /// </summary>
        public IDictionary<string, string> Metadata
        {
            get { return this.metadata; }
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
