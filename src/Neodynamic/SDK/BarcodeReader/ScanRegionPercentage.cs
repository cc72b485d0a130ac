namespace Neodynamic.SDK.BarcodeReader
{
    using System;

    /// <summary>
    /// Represents the region to apply barcode scanning relative to the image where barcodes were found specified by percentages.
    /// </summary>
    public struct ScanRegionPercentage
    {
        //Internal fields
        private double startX;
        private double endX;
        private double startY;
        private double endY;
        /// <summary>
        /// All four bounds are zero, so IsZero returns true; it is built without Validate, which
        /// would reject it because EndX equals StartX.
        /// </summary>
        public static readonly ScanRegionPercentage Empty = new ScanRegionPercentage();

        /// <summary>
        /// Bounds are percentages of the image size, e.g. (10, 60, 0, 50) covers the left-middle
        /// half width and top half height.
        /// </summary>
        public ScanRegionPercentage(double startX, double endX, double startY, double endY)
        {
            this.startX = startX;
            this.endX = endX;
            this.startY = startY;
            this.endY = endY;
            // Runs after all four fields are assigned, so the End-greater-than-Start checks see
            // both values.
            Validate();
        }

        /// <summary>       
        /// Represents the beginning of the horizontal axis of the region where barcodes will be scanned. 
        /// This value must be zero or greater.
        /// </summary>
        public double StartX
        {
            get
            {
                return startX;
            }
            set
            {
                // Setters check only their own bound; Start below End is enforced by Validate, not
                // here, so setting them one at a time can leave StartX at or above EndX.
                if (value >= 0)
                    startX = value;
                else
                    throw new ArgumentException("StartX value must be greater or equal to zero.");

            }
        }

        /// <summary>       
        /// Represents the end of the horizontal axis of the region where barcodes will be scanned. 
        /// This value must be greater than zero and no greater than 100.
        /// </summary>
        public double EndX
        {
            get
            {
                return endX;
            }
            set
            {
                // Only the constructor's Validate rejects EndX at or below StartX.
                if (value <= 0)
                    throw new ArgumentException("EndX value must be greater than zero.");
                if (value > 100)
                    throw new ArgumentException("EndX value must be no greater than 100.");
                endX = value;

            }
        }

        /// <summary>       
        /// Represents the beginning of the vertical axis of the region where barcodes will be scanned. 
        /// This value must be zero or greater.
        /// </summary>
        public double StartY
        {
            get
            {
                return startY;
            }
            set
            {
                if (value >= 0)
                    startY = value;
                else
                    throw new ArgumentException("StartY value must be greather than or equal to zero.");

            }
        }

        /// <summary>       
        /// Represents the end of the vertical axis of the region where barcodes will be scanned. 
        /// This value must be greater than zero and no greater than 100.
        /// </summary>
        public double EndY
        {
            get
            {
                return endY;
            }
            set
            {
                if (value <= 0)
                    throw new ArgumentException("EndY value must be greater than zero.");
                if (value > 100)
                    throw new ArgumentException("EndY value must be no greater than 100.");
                endY = value;

            }
        }

        /// <summary>
        /// Checks run in order and throw on the first failure, X bounds before Y bounds.
        /// </summary>
        internal void Validate()
        {
        	if (startX < 0)
            	throw new ArgumentException("StartX value must be greater or equal to zero.");	
            else if (endX <= startX)
                throw new ArgumentException("EndX value must be greater than StartX value.");	
            else if (endX > 100)
                throw new ArgumentException("EndX value must be no greater than 100.");	
            else if (startY < 0)
                throw new ArgumentException("StartY value must be greather than or equal to zero.");	
            else if (endY <= startY)
                throw new ArgumentException("EndY value must be greater than StartY value.");	
            else if (endY > 100)
                throw new ArgumentException("EndY value must be no greater than 100.");	
        }

        /// <summary>
        /// True only when all four bounds are exactly zero, as in Empty.
        /// </summary>
        internal bool IsZero()
        {
            if (StartX == 0  &&
                EndX == 0 &&
                StartY == 0 &&
                EndY == 0)
                    return true;
            return false;
        }
    }
}
