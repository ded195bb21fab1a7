// Stand-in for the maker's SAL (scanning abstraction layer) library: a stage position.
using Rendario.Types;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// A stage position as the SAL reports it. Any coordinate may be null when unknown; R is
    /// null for a stage without rotation.
    /// </summary>
    public class StagePosition
    {
        public StagePosition(Length x, Length y, Length z, Angle r)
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
        /// The rotation, or null.
        /// </summary>
        public Angle R { get; set; }

        public override string ToString()
        {
            return string.Format("X={0}, Y={1}, Z={2}, R={3}", this.X, this.Y, this.Z, this.R);
        }
    }
}
