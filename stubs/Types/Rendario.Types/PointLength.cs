// Stand-in for the maker's Rendario.Types library: a point of two lengths.
namespace Rendario.Types
{
    /// <summary>
    /// A point whose coordinates are lengths.
    /// </summary>
    public class PointLength
    {
        private readonly Length x;
        private readonly Length y;

        public PointLength(Length x, Length y)
        {
            this.x = x;
            this.y = y;
        }

        public Length X
        {
            get { return this.x; }
        }

        public Length Y
        {
            get { return this.y; }
        }
    }
}
