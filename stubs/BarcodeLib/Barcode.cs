// Stand-in for BarcodeLib's Barcode (the members the reports call), drawing the bars with ZXing.Net.
using System;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    public enum TYPE { CODE128C, LOGMARS }

    public class Barcode : IDisposable
    {
        public Barcode(string data, TYPE type)
        {
        }

        public Image Encode(TYPE type, string data)
        {
            // CODE128C becomes ZXing's automatic Code 128, not BarcodeLib's forced set C.
            var writer = new BarcodeWriter
            {
                Format = type == TYPE.LOGMARS ? BarcodeFormat.CODE_39 : BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = 300, Height = 150, PureBarcode = true, Margin = 0 }
            };
            return writer.Write(data);
        }

        public void Dispose()
        {
        }
    }
}
