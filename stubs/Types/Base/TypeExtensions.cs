// Stand-in for the maker's Rendario.Applications.Perseus.Base library: conversions between the
// host's base types and the Rendario.Types / SAL types.
using Rendario.Applications.SAL;
using BaseAngle = Rendario.Applications.Perseus.Base.Types.Angle;
using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;
using Position = Rendario.Applications.Perseus.Base.Types.Position;
using RendarioAngle = Rendario.Types.Angle;
using RendarioAngleUnit = Rendario.Types.AngleUnit;
using RendarioLength = Rendario.Types.Length;
using RendarioLinearUnit = Rendario.Types.LinearUnit;
using RendarioPercentage = Rendario.Types.Percentage;
using RendarioPointLength = Rendario.Types.PointLength;

namespace Rendario.Applications.Perseus.Base.Types.Conversions
{
    /// <summary>
    /// Converts between the host's base types and the Rendario types. Empty base values and
    /// null Rendario values map onto each other.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Empty gives null; otherwise the same length in the most readable unit (m, mm, µm or
        /// nm), e.g. 0.0001 m gives 100 µm.
        /// </summary>
        public static RendarioLength ToRendarioType(this BaseLength length)
        {
            if (length == BaseLength.Empty)
            {
                return null;
            }

            double meters = length.Meters;
            double magnitude = System.Math.Abs(meters);
            RendarioLinearUnit unit;
            if (magnitude == 0.0 || magnitude >= 1.0 || double.IsNaN(magnitude) || double.IsInfinity(magnitude))
            {
                unit = RendarioLinearUnit.Meters;
            }
            else if (magnitude >= 1e-3)
            {
                unit = RendarioLinearUnit.Millimeters;
            }
            else if (magnitude >= 1e-6)
            {
                unit = RendarioLinearUnit.Micrometers;
            }
            else
            {
                unit = RendarioLinearUnit.Nanometers;
            }

            return RendarioLength.FromMeters(meters, unit);
        }

        /// <summary>
        /// Null gives Empty.
        /// </summary>
        public static BaseLength ToBase(this RendarioLength length)
        {
            return length == null ? BaseLength.Empty : BaseLength.FromMeters(length.RawValue);
        }

        /// <summary>
        /// Empty gives null; otherwise the same angle in degrees.
        /// </summary>
        public static RendarioAngle ToRendarioType(this BaseAngle angle)
        {
            if (angle == BaseAngle.Empty)
            {
                return null;
            }

            double degrees = new RendarioAngle(angle.Radians, RendarioAngleUnit.Radians).GetValue(RendarioAngleUnit.Degrees);
            return new RendarioAngle(degrees, RendarioAngleUnit.Degrees);
        }

        /// <summary>
        /// Null gives Empty.
        /// </summary>
        public static BaseAngle ToBase(this RendarioAngle angle)
        {
            return angle == null ? BaseAngle.Empty : BaseAngle.FromRadians(angle.RawValue);
        }

        /// <summary>
        /// The position's X and Y; an Empty coordinate becomes null.
        /// </summary>
        public static RendarioPointLength ToPointLength(this Position position)
        {
            return new RendarioPointLength(position.X.ToRendarioType(), position.Y.ToRendarioType());
        }

        /// <summary>
        /// A fraction as a percentage: 0.1 gives 10 %.
        /// </summary>
        public static RendarioPercentage ToRendarioPercentage(this double fraction)
        {
            return new RendarioPercentage(fraction * 100.0);
        }

        /// <summary>
        /// The position for the SAL; Empty coordinates and a missing or Empty R become null.
        /// </summary>
        public static StagePosition ToSalPosition(this Position position)
        {
            return new StagePosition(
                position.X.ToRendarioType(),
                position.Y.ToRendarioType(),
                position.Z.ToRendarioType(),
                position.R.HasValue ? position.R.Value.ToRendarioType() : null);
        }

        /// <summary>
        /// The position for the host; null coordinates become Empty and a null R stays null. A
        /// null stage position gives a position whose coordinates are all Empty.
        /// </summary>
        public static Position ToBase(this StagePosition position)
        {
            if (position == null)
            {
                return new Position(BaseLength.Empty, BaseLength.Empty, BaseLength.Empty, null);
            }

            BaseAngle? r = null;
            if (position.R != null)
            {
                r = position.R.ToBase();
            }

            return new Position(position.X.ToBase(), position.Y.ToBase(), position.Z.ToBase(), r);
        }
    }
}
