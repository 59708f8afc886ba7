/*
 * Holds one outgoing scan: its pages, the recipient addresses and an optional message, kept in
 * public fields with a parameterless constructor so XmlSerializer can write and read it.
 */
using System.Collections;
using System.Xml.Serialization;
using System.Drawing.Imaging;

namespace zendeNex
{
    public class Scan
    {
        public ScanImage[] ImageList;
        public string[] RecipientArray;
        public string EmailMessage = "";

        public Scan(ArrayList imageList, string[] recipientArray, string emailMessage)
        {
            ImageList = (ScanImage[])imageList.ToArray(typeof(ScanImage));
            RecipientArray = recipientArray;
            EmailMessage = emailMessage;
        }

        public Scan()
        {
            //Parameterless ctor needed for XmlSerializer()
        }

    }
}
