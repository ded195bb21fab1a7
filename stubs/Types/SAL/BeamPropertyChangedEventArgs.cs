// Stand-in for the maker's SAL (scanning abstraction layer) library: beam-property event data.
using System;
using Rendario.Common.Metadata;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// Tells that a property of a beam changed, and gives its new value.
    /// </summary>
    public class BeamPropertyChangedEventArgs<T> : EventArgs
    {
        private readonly BeamType beamType;
        private readonly T data;

        public BeamPropertyChangedEventArgs(BeamType beamType, T data)
        {
            this.beamType = beamType;
            this.data = data;
        }

        public BeamType BeamType
        {
            get { return this.beamType; }
        }

        /// <summary>
        /// The property's new value.
        /// </summary>
        public T Data
        {
            get { return this.data; }
        }
    }
}
