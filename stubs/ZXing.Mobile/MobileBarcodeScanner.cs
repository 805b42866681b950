// Stands in for ZXing.Net.Mobile's MobileBarcodeScanner (the camera scanner): the phone's camera is
// shown an image file, which ZXing.Net decodes.
using System.Threading.Tasks;
using Android;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app)
        {
        }

        /// <summary>Opens the camera; null when it is closed without an image or the image holds no code.</summary>
        public async Task<Result> Scan()
        {
            string image = await Phone.OpenCamera();
            if (image == null)
            {
                return null;
            }
            using (SKBitmap bitmap = SKBitmap.Decode(image).Copy(SKColorType.Bgra8888))
            {
                var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                return new BarcodeReaderGeneric().Decode(source);
            }
        }
    }
}
