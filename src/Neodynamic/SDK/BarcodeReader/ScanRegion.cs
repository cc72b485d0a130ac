namespace Neodynamic.SDK.BarcodeReader
{
    using System.Drawing;

    /// <summary>
    /// Represents a region within an image to apply barcode scanning and reading.
    /// </summary>
    public class ScanRegion
    {
        //Internal fields
        private Rectangle regionRect = Rectangle.Empty;
        /// <summary>
        /// Stays Empty (all zero) when a pixel rectangle is given, so IsZero can tell which form of
        /// region was set.
        /// </summary>
        private ScanRegionPercentage regionPercentage = ScanRegionPercentage.Empty;

        //public fields
        public static readonly ScanRegion Empty = new ScanRegion();


        /// <summary>
        /// Only the rectangle is set; RegionPercentage stays Empty.
        /// </summary>
        public ScanRegion(Rectangle rect)
        {
            // Copies each coordinate, so the stored rectangle holds the same values as the one
            // passed in.
            regionRect = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Only the percentages are set; RegionRect stays Rectangle.Empty.
        /// </summary>
        public ScanRegion(ScanRegionPercentage regionPercentage)
        {
            this.regionPercentage = regionPercentage;
        }


        /// <summary>
        /// Both forms stay empty, the same state as ScanRegion.Empty.
        /// </summary>
        public ScanRegion()
        {
        }

        /// <summary>
        /// Specifies the rectangle region to apply barcode scanning.
        /// </summary>
        public Rectangle RegionRect
        { 
            get { return regionRect; } 
            set { regionRect = value; }
        }

        /// <summary>
        /// Specifies the rectangle region as percentage of the image width and heigth.
        /// </summary>
        public ScanRegionPercentage RegionPercentage
        { 
            get { return regionPercentage; } 
            set { regionPercentage = value; }
        }
    }
}
