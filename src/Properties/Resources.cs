using System.IO;

namespace EVTARIX.SAA.Properties
{
    /// <summary>
    /// The factory firmware images embedded in this library. The images shipped here are blank
    /// placeholders (1 KiB of 0xFF each), not the maker's firmware.
    /// </summary>
    internal class Resources
    {
        internal static byte[] usb_saa_v1_0_10_bin
        {
            get { return Read(SMBusAdapter.Latest_Firmware_Resource_Name); }
        }

        internal static byte[] usb_saa_v2_0_17
        {
            get { return Read(UsbiaAdapter.Latest_Firmware_Resource_Name); }
        }

        private static byte[] Read(string resource_name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(resource_name))
            using (MemoryStream image = new MemoryStream())
            {
                stream.CopyTo(image);
                return image.ToArray();
            }
        }
    }
}
