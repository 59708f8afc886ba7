/*
 * Declares a fixed-layout record of device and display settings whose fields follow the native
 * DEVMODE structure in order, so it can be marshalled to and from native code as one block.
 */
using System.Runtime.InteropServices;

namespace zendeNex
{
    /// <summary>
    /// Sequential layout keeps fields in declaration order; reordering, adding or removing any
    /// field shifts every later offset and breaks the match with the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct DeviceMode
    {
        /// <summary>
        /// DeviceName0 to DeviceName31 together form an inline 32-character name buffer, because a
        /// plain array field would be stored as a reference rather than in place.
        /// </summary>
        public char DeviceName0;
        public char DeviceName1;
        public char DeviceName2;
        public char DeviceName3;
        public char DeviceName4;
        public char DeviceName5;
        public char DeviceName6;
        public char DeviceName7;
        public char DeviceName8;
        public char DeviceName9;
        public char DeviceName10;
        public char DeviceName11;
        public char DeviceName12;
        public char DeviceName13;
        public char DeviceName14;
        public char DeviceName15;
        public char DeviceName16;
        public char DeviceName17;
        public char DeviceName18;
        public char DeviceName19;
        public char DeviceName20;
        public char DeviceName21;
        public char DeviceName22;
        public char DeviceName23;
        public char DeviceName24;
        public char DeviceName25;
        public char DeviceName26;
        public char DeviceName27;
        public char DeviceName28;
        public char DeviceName29;
        public char DeviceName30;
        public char DeviceName31; // end of device name

        public short SpecVersion;
        public short DriverVersion;
        /// <summary>
        /// Under the DEVMODE convention, Size holds this structure's byte size and Fields is a bit
        /// mask telling which later members carry valid values.
        /// </summary>
        public short Size;
        public short DriverExtra;
        public int Fields;

        public short Orientation;
        public short PaperSize;
        public short PaperLength;
        public short PaperWidth;

        public short Scale;
        public short Copies;
        public short DefaultSource;
        public short PrintQuality;
        public short Color;
        public short Duplex;
        public short YResolution;
        public short TTOption;
        public short Collate;

        /// <summary>
        /// FormName0 to FormName31 form a second inline 32-character buffer, read in order like the
        /// device name.
        /// </summary>
        public char FormName0;
        public char FormName1;
        public char FormName2;
        public char FormName3;
        public char FormName4;
        public char FormName5;
        public char FormName6;
        public char FormName7;
        public char FormName8;
        public char FormName9;
        public char FormName10;
        public char FormName11;
        public char FormName12;
        public char FormName13;
        public char FormName14;
        public char FormName15;
        public char FormName16;
        public char FormName17;
        public char FormName18;
        public char FormName19;
        public char FormName20;
        public char FormName21;
        public char FormName22;
        public char FormName23;
        public char FormName24;
        public char FormName25;
        public char FormName26;
        public char FormName27;
        public char FormName28;
        public char FormName29;
        public char FormName30;
        public char FormName31;

        public short LogPixels;
        /// <summary>
        /// From here the fields describe the display: colour depth, pixel width and height, flags,
        /// refresh rate and orientation.
        /// </summary>
        public int BitsPerPel;
        public int PelsWidth;
        public int PelsHeight;
        public int DisplayFlags;
        public int DisplayFrequency;
        public int DisplayOrientation;

    }
}
