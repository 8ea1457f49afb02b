// Stand-in for ZXing.Net.Maui: BarcodeGeneratorView encodes its Value with the real ZXing.Net package and renders nothing.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
    public enum BarcodeFormat { QrCode }
}

namespace ZXing.Net.Maui.Controls
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>
        /// Registers nothing, unlike ZXing.Net.Maui, which adds the barcode views' handlers.
        /// </summary>
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }

    public class BarcodeGeneratorView : View
    {
        string value;

        public BarcodeFormat Format { get; set; } = BarcodeFormat.QrCode;
        public Color ForegroundColor { get; set; }

        /// <summary>The modules of the code shown for Value.</summary>
        public global::ZXing.Common.BitMatrix Matrix { get; private set; }

        public string Value
        {
            get => value;
            set
            {
                Matrix = string.IsNullOrEmpty(value) ? null
                    : new global::ZXing.QrCode.QRCodeWriter().encode(value, global::ZXing.BarcodeFormat.QR_CODE, 0, 0);
                Set(ref this.value, value);
            }
        }
    }
}
