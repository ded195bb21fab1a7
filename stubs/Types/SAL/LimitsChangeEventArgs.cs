// Stand-in for the maker's SAL (scanning abstraction layer) library: limits-changed event data.
using System;
using Rendario.Common.Metadata;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// Tells that the limits of a beam setting changed, and for which beam.
    /// </summary>
    public class LimitsChangeEventArgs<T> : EventArgs
    {
        private readonly BeamType beamType;

        public LimitsChangeEventArgs(BeamType beamType, Limits<T> limits)
        {
            this.beamType = beamType;
        }

        public BeamType BeamType
        {
            get { return this.beamType; }
        }
    }
}
