// Stand-in for the maker's GDI Version2 interface library: the project a setup runs for.
using System;

namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// Identifies the project and the tile grid a setup runs for.
    /// </summary>
    public class ProjectInfo
    {
        private uint rows;
        private uint columns;

        /// <summary>Creates project info for a grid of rows by columns tiles.</summary>
        public ProjectInfo(Guid projectGuid, string projectName, uint rows, uint columns)
        {
            this.rows = rows;
            this.columns = columns;
        }

        /// <summary>Number of tile rows.</summary>
        public uint Rows
        {
            get { return this.rows; }
            set { this.rows = value; }
        }

        /// <summary>Number of tile columns.</summary>
        public uint Columns
        {
            get { return this.columns; }
            set { this.columns = value; }
        }
    }
}
