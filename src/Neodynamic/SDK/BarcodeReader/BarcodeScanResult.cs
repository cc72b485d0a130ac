/*
 * Holds one decoded barcode: its text, the symbology it was read as, and a byte form of the text.
 * Two results are equal when symbology and text match, which is what the reader's duplicate check
 * relies on. The text field is internal so the reader can overwrite it after construction.
 */
using System;
using System.Text;

namespace Neodynamic.SDK.BarcodeReader
{
    public class BarcodeScanResult
    {
        internal string text;
        private byte[] _rawBytes;
        private Symbology _symbology;

        internal BarcodeScanResult(string text, byte[] rawBytes, Symbology symbology)
        {
            this.text = text;
            _rawBytes = rawBytes;
            _symbology = symbology;
        }

        public string Text { get { return text; } }

        public byte[] RawBytes
        {
            get
            {
                // Recomputed as UTF-8 from the current text on every read, replacing any stored
                // bytes; stored bytes are returned only when text is null or empty.
                if (!string.IsNullOrEmpty(text))
                {
                    _rawBytes = System.Text.Encoding.UTF8.GetBytes(text);
                }

                return _rawBytes;
            }
        }

        public Symbology Symbology { get { return _symbology; } }

        public bool Equals(BarcodeScanResult barcodeScanResult)
        {
            if (barcodeScanResult.Symbology == this.Symbology)
            {
                return barcodeScanResult.Text == this.Text;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is BarcodeScanResult))
            {
                return false;
            }

            return this.Equals((Neodynamic.SDK.BarcodeReader.BarcodeScanResult)obj);
        }

        /// <summary>
        /// Combines the same two values that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCombiner.HashPair(this.Symbology, this.Text);
        }
    }
}
