// Stand-in for the maker's SAL (scanning abstraction layer) library: limits-changed event data.
using System;
using Rendario.Common.Metadata;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// Tells that the limits of a beam setting changed, and gives the new limits.
    /// </summary>
    public class LimitsChangeEventArgs<T> : EventArgs
    {
        private readonly BeamType beamType;
        private readonly Limits<T> limits;

        public LimitsChangeEventArgs(BeamType beamType, Limits<T> limits)
        {
            this.beamType = beamType;
            this.limits = limits;
        }

        public BeamType BeamType
        {
            get { return this.beamType; }
        }

        public Limits<T> Limits
        {
            get { return this.limits; }
        }
    }
}
