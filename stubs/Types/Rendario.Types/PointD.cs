// Stand-in for the maker's Rendario.Types library: a point of two doubles.
namespace Rendario.Types
{
    /// <summary>
    /// A point with double coordinates.
    /// </summary>
    public struct PointD
    {
        private readonly double x;
        private readonly double y;

        public PointD(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return this.x; }
        }

        public double Y
        {
            get { return this.y; }
        }
    }
}
