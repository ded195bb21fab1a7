// Stand-in for the maker's SAL (scanning abstraction layer) library: a scan resolution.
using System.Globalization;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// A scan resolution in pixels, such as 1024x884.
    /// </summary>
    public struct ScanResolution
    {
        private readonly int width;
        private readonly int height;

        public ScanResolution(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public ScanResolution(uint width, uint height)
            : this((int)width, (int)height)
        {
        }

        public int Width
        {
            get { return this.width; }
        }

        public int Height
        {
            get { return this.height; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ScanResolution))
            {
                return false;
            }

            ScanResolution other = (ScanResolution)obj;
            return this.width == other.width && this.height == other.height;
        }

        public override int GetHashCode()
        {
            return (this.width * 397) ^ this.height;
        }

        /// <summary>
        /// Width and height, e.g. "1024x884".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", this.width, this.height);
        }
    }
}
