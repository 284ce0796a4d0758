// Stand-in for ZXing's Unity reader: decodes camera pixels through ZXing.Net.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader
    {
        readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric();

        public Result Decode(Color32[] pixels, int width, int height)
        {
            var rgba = new byte[pixels.Length * 4];
            for (var i = 0; i < pixels.Length; i++)
            {
                rgba[i * 4] = pixels[i].r;
                rgba[i * 4 + 1] = pixels[i].g;
                rgba[i * 4 + 2] = pixels[i].b;
                rgba[i * 4 + 3] = pixels[i].a;
            }
            return reader.Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}
