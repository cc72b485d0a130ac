using System;

namespace Neodynamic.SDK.BarcodeReader
{
    /// <summary>
    /// Thrown when a scan cannot start, such as when no symbology is selected.
    /// </summary>
    public class BarcodeReaderException : Exception
    {
        public BarcodeReaderException(string message) : base(message)
        {
        }
    }
}
