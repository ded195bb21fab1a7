// Stand-in for the maker's Rendario.Types library: a rectangle measured in lengths.
namespace Rendario.Types
{
    /// <summary>
    /// A rectangle given by a corner (X, Y) and its width and height, all lengths.
    /// </summary>
    public class RectangleLength
    {
        private readonly Length x;
        private readonly Length y;
        private readonly Length width;
        private readonly Length height;

        public RectangleLength(Length x, Length y, Length width, Length height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Length X
        {
            get { return this.x; }
        }

        public Length Y
        {
            get { return this.y; }
        }

        public Length Width
        {
            get { return this.width; }
        }

        public Length Height
        {
            get { return this.height; }
        }
    }
}
