// Stand-in for the maker's SAL (scanning abstraction layer) library: a detector setting.
using System.Globalization;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// The detector stored for a quad: its name and the quad it is read from.
    /// </summary>
    public class Detector
    {
        private readonly string name;
        private readonly int quadIndex;

        public Detector(string name, int quadIndex)
        {
            this.name = name;
            this.quadIndex = quadIndex;
        }

        /// <summary>
        /// The detector's name, e.g. "SE".
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// A name for the user, e.g. "SE (Quad 1)" for quad index 0; "Detector (Quad 1)" when
        /// there is no name.
        /// </summary>
        public string DisplayName()
        {
            string shownName = string.IsNullOrEmpty(this.name) ? "Detector" : this.name.Trim();
            return string.Format(CultureInfo.InvariantCulture, "{0} (Quad {1})", shownName, this.quadIndex + 1);
        }

        public override string ToString()
        {
            return this.DisplayName();
        }
    }
}
