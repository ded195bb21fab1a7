// Stand-in for the maker's SAL (scanning abstraction layer) library: a resolution on offer.
namespace Rendario.Applications.SAL
{
    /// <summary>
    /// A scan resolution a microscope offers, and whether it can be chosen now.
    /// </summary>
    public class ScanResolutionOption
    {
        private readonly ScanResolution scanResolution;
        private readonly bool enabled;

        /// <summary>
        /// An enabled option.
        /// </summary>
        public ScanResolutionOption(ScanResolution res)
            : this(res, true)
        {
        }

        public ScanResolutionOption(ScanResolution res, bool enabled)
        {
            this.scanResolution = res;
            this.enabled = enabled;
        }

        public ScanResolution ScanResolution
        {
            get { return this.scanResolution; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
        }

        /// <summary>
        /// The resolution, e.g. "1024x884".
        /// </summary>
        public override string ToString()
        {
            return this.scanResolution.ToString();
        }
    }
}
