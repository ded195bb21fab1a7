// Stand-in for the maker's Rendario.Applications.Common.TilingMath library: tile grid geometry.
using Rendario.Types;

namespace Rendario.Applications.Common.TilingMath
{
    /// <summary>
    /// A grid of columns x rows overlapping tiles centred on an origin, in stage coordinates
    /// (Y points up). Row 0 is the top row and column 0 the left column; neighbouring tiles are
    /// size * (1 - overlap / 100) apart.
    /// </summary>
    public class StagePositioning
    {
        private readonly PointLength origin;
        private readonly uint columns;
        private readonly uint rows;
        private readonly Length tileWidth;
        private readonly Length tileHeight;
        private readonly Percentage horizontalOverlap;
        private readonly Percentage verticalOverlap;

        public StagePositioning(PointLength origin, uint columns, uint rows, Length tileWidth, Length tileHeight, Percentage horizontalOverlap, Percentage verticalOverlap)
        {
            this.origin = origin;
            this.columns = columns;
            this.rows = rows;
            this.tileWidth = tileWidth;
            this.tileHeight = tileHeight;
            this.horizontalOverlap = horizontalOverlap;
            this.verticalOverlap = verticalOverlap;
        }

        /// <summary>
        /// The rectangle of a tile: X and Y are its top-left corner, so its centre is at
        /// (X + Width / 2, Y - Height / 2).
        /// </summary>
        public RectangleLength GetRect(uint row, uint column)
        {
            double width = this.tileWidth.RawValue;
            double height = this.tileHeight.RawValue;
            double stepX = Step(width, this.horizontalOverlap);
            double stepY = Step(height, this.verticalOverlap);
            double gridWidth = width + ((this.columns - 1.0) * stepX);
            double gridHeight = height + ((this.rows - 1.0) * stepY);

            double left = this.origin.X.RawValue - (gridWidth / 2.0) + (column * stepX);
            double top = this.origin.Y.RawValue + (gridHeight / 2.0) - (row * stepY);

            return new RectangleLength(
                Length.FromMeters(left, this.origin.X.Unit),
                Length.FromMeters(top, this.origin.Y.Unit),
                this.tileWidth,
                this.tileHeight);
        }

        /// <summary>
        /// The tile size that makes count tiles, overlapping by overlap, span exactly width:
        /// width = size * (count - (count - 1) * overlap / 100). The result is in width's unit.
        /// </summary>
        public static Length GetTileSize(uint count, Length width, Percentage overlap)
        {
            double tilesSpanned = count - ((count - 1.0) * overlap.RawValue / 100.0);
            return new Length(width.Value / tilesSpanned, width.Unit);
        }

        private static double Step(double size, Percentage overlap)
        {
            return size * (1.0 - (overlap.RawValue / 100.0));
        }
    }
}
