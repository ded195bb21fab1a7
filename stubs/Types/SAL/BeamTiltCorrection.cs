// Stand-in for the maker's SAL (scanning abstraction layer) library: beam tilt correction.
using Rendario.Types;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// The beam tilt correction settings of a beam.
    /// </summary>
    public class BeamTiltCorrection
    {
        public bool Enabled { get; set; }

        public Angle TiltCorrectionAngle { get; set; }

        public Angle PreTiltCorrectionAngle { get; set; }
    }
}
