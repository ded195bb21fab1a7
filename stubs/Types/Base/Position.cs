// Stand-in for the maker's Rendario.Applications.Perseus.Base library: the host's stage position.
namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// A stage position: X and Y, a height Z and an optional rotation R.
    /// </summary>
    public struct Position
    {
        /// <summary>
        /// A position with an Empty Z and no rotation.
        /// </summary>
        public Position(Length x, Length y)
            : this(x, y, Length.Empty, null)
        {
        }

        public Position(Length x, Length y, Length z, Angle? r)
            : this()
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.R = r;
        }

        public Length X { get; set; }

        public Length Y { get; set; }

        public Length Z { get; set; }

        /// <summary>
        /// The rotation, or null when there is none.
        /// </summary>
        public Angle? R { get; set; }

        public override string ToString()
        {
            return string.Format("X={0}, Y={1}, Z={2}, R={3}", this.X, this.Y, this.Z, this.R.HasValue ? this.R.Value.ToString() : "none");
        }
    }
}
