/*
 * Represents one captured page. The constructor accepts only files whose first bytes carry a JPEG
 * start marker, records the capture type and path, and has the native helper write a bitmap
 * thumbnail beside the image while reporting the image's full width and height. Only paths and
 * sizes are serialized, and the thumbnail is reloaded from disk when asked for.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Text;

namespace zendeNex
{
    public class ScanImage : IDisposable
    {

        public CaptureTypes ScanType = CaptureTypes.Whiteboard;
        public string ImagePath = null;
        public string ThumbPath = null;
        public int ImageWidth = 0;
        public int ImageHeight = 0;

        [XmlIgnore]
        [SoapIgnore]
        public Image ThumbnailImage
        {
            get
            {
                // Each read decodes the file again and returns a new Image that the caller owns. A
                // missing thumbnail file yields a blank 10x10 bitmap instead.
                return LoadBitmapFromFile(ThumbPath);
            }
        }
            

        public ScanImage(string sourceImagePath, CaptureTypes scanType)
        {

            AppGlobal.LogDebug(String.Concat("ScanImage(", sourceImagePath, ", ", scanType.ToString(), ")"));

            // AppLoop in zendeNexForm matches this exact message text to tell this case apart from
            // other ArgumentExceptions, so the text must not change.
            if (!IsFileJPEG(sourceImagePath))
                throw new ArgumentException("Only JPEG images are supported");

            
            this.ScanType = scanType;
            this.ImagePath = sourceImagePath;
            // Example: an image at scan01.jpg gets its thumbnail at scan01_T.bmp in the same
            // folder.
            this.ThumbPath = Path.ChangeExtension(sourceImagePath, null) + "_T.bmp";

            string errMsg = Win32ImageManager.MakeThumbnail(this.ImagePath, this.ThumbPath, out this.ImageWidth, out this.ImageHeight);

            // A non-null string from MakeThumbnail is its error text, and construction fails with
            // it.
            if (errMsg != null)
                throw new ApplicationException(errMsg);

        }


        public ScanImage() { }

        private bool IsFileJPEG(string filePath)
        {
            AppGlobal.LogDebug("IsFileJPEG()");

            const int examineBufferLen = 1024 * 100; //Reads up to the first 100k; only the first bytes are examined.
            byte[] examineBuffer = new byte[examineBufferLen];
            Array.Clear(examineBuffer, 0, examineBufferLen);

            int read;

            using (System.IO.FileStream fs = System.IO.File.OpenRead(filePath))
            {
                // Fewer than four bytes cannot hold a marker. Otherwise only bytes 0 to 2 are
                // compared.
                read = fs.Read(examineBuffer, 0, examineBufferLen - 1);
                if (read < 4)
                    return false;
            }
            // Every JPEG (JFIF or Exif) starts with the start-of-image marker FF D8 and a marker.
            if (examineBuffer[0] == 0xFF && examineBuffer[1] == 0xD8 && examineBuffer[2] == 0xFF)
                return true;

            return false;
        }

        private void RotateThumbnail(ref Image srcImage)
        {
            AppGlobal.LogDebug("RotateThumbnail()");

            Image rotatedImage = new Bitmap(srcImage.Height, srcImage.Width);
            Bitmap rotatedBitmap = (Bitmap)rotatedImage;


            for (int i = 0; i < srcImage.Width; i++)
                for (int j = 0; j < srcImage.Height; j++)
                    rotatedBitmap.SetPixel(j, srcImage.Width - 1 - i, ((Bitmap)srcImage).GetPixel(i, j));


            srcImage.Dispose();
            srcImage = rotatedImage;
        }

        private Bitmap LoadBitmapFromFile(string filePath)
        {
            try
            {
                return new Bitmap(filePath);
            }
            catch (FileNotFoundException)
            {
                return new Bitmap(10, 10);
            }
        }


        public void Dispose()
        {
        }
    }
}
