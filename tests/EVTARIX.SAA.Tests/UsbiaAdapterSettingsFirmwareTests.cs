/*
 * Checks version-based upgrade flags, the settings calls and the firmware routines of 2.x adapters
 * plugged in with firmware 2.0.16 and 2.0.17. Firmware tests write temporary image files, follow
 * progress events through download, verify and backup, and check the EEPROM contents read back
 * afterwards. Temporary files are deleted in finally, so a failed assertion leaves none behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class UsbiaAdapterSettingsFirmwareTests : StandInTest
    {
        [Fact]
        public void Settings_are_kept_and_the_version_tells_which_upgrades_apply()
        {
            string outdated = Plug("usbia-2.0.16", "2.0.16");
            UsbiaAdapter usbia = Discover_2x(Plug("usbia-2.0.17", "2.0.17")), old = UsbiaAdapter.Adapters.Find(a => a.USB_Pathname == outdated);

            List<string> received = new List<string>();
            // Records the text each request received, so the version reply can be checked as a
            // string.
            EventHandler<UsbiaAdapter.RequestCompleteEventArgs> record = (s, e) => received.Add(e.Received);
            UsbiaAdapter.RequestComplete += record;
            try
            {
                Assert.Equal(new Version(2, 0, 16), old.getVersion());
            }
            finally
            {
                UsbiaAdapter.RequestComplete -= record;
            }
            // Only getVersion ran while the handler was attached, so exactly one reply is
            // expected.
            Assert.Equal(new[] { "2.0.16" }, received);
            Assert.Equal(new Version(2, 0, 17), usbia.Version);
            Assert.False(usbia.Firmware_Upgrade_Required);
            Assert.False(usbia.Firmware_Upgrade_Recommended);
            // With 2.0.16, an upgrade is expected to be both required and recommended, while
            // 2.0.17 needs neither.
            Assert.True(old.Firmware_Upgrade_Required);
            Assert.True(old.Firmware_Upgrade_Recommended);

            Assert.Equal(SAAStatus.Success, usbia.setPecEnabled(true));
            Assert.Equal(SAAStatus.Success, usbia.setBusSpeed(UsbiaAdapter.BusSpeed.Speed400KHz));
            // The result records the settings before and after: speed 400 kHz, set just above,
            // becomes 100 kHz, and PEC is turned off.
            UsbiaAdapter.SetMajorResult result = usbia.setMajorSettings(UsbiaAdapter.BusSpeed.Speed100KHz, false, false);
            Assert.False(result.Had_Set_Error);
            Assert.True(result.Modified);
            Assert.Equal(UsbiaAdapter.BusSpeed.Speed400KHz, result.Orig.Speed);
            Assert.Equal(UsbiaAdapter.BusSpeed.Speed100KHz, result.New.Speed);
            Assert.False(result.New.PEC);
            Assert.Equal(SAAStatus.Success, usbia.setMajorSettings(new UsbiaAdapter.MajorSettings { PEC = true }, true));
            Assert.True(usbia.getMajorSettings().PEC);
            Assert.Equal(SAAStatus.Success, usbia.setPullUps(UsbiaAdapter.ResistorValue.Ohm1k, UsbiaAdapter.ResistorValue.Ohm2k2, UsbiaAdapter.ResistorValue.OpenDrain));
            Assert.Equal(SAAStatus.Success, usbia.runTestProgram());
        }

        [Fact]
        public void Firmware_file_downloads_verifies_and_backs_up()
        {
            UsbiaAdapter usbia = Discover_2x(Plug("usbia-firmware", "2.0.17"));
            // A 40-byte image holding the values 7 to 46.
            byte[] image = Enumerable.Range(0, 40).Select(i => (byte)(i + 7)).ToArray();
            string file = Path.GetTempFileName(), backup = Path.GetTempFileName();
            List<string> progress = new List<string>();
            usbia.FirmwareDownloadProgress += (s, e) => progress.Add("download " + e.Percent_Complete);
            usbia.FirmwareVerifyProgress += (s, e) => progress.Add("verify " + e.Percent_Complete);
            int backed_up = 0;
            usbia.FirmwareBackupProgress += (s, e) => backed_up++;
            try
            {
                File.WriteAllBytes(file, image);
                Assert.Equal(image, usbia.Read_Firmware_Image(file));

                usbia.Download_Firmware(file, true);
                usbia.Verify_Firmware_On_SAA(image);
                Assert.True(usbia.Backup_Firmware(backup));

                // The backup is longer than the image, so only its first 40 bytes are compared.
                Assert.Equal(image, File.ReadAllBytes(backup).Take(40));
                byte[] read = new byte[2];
                Assert.Equal(SAAStatus.Success, usbia.writeEeprom(0x100, 2, new byte[] { 5, 6 }));
                Assert.Equal(SAAStatus.Success, usbia.readEeprom(0x100, 2, ref read));
                Assert.Equal(new byte[] { 5, 6 }, read);
            }
            finally
            {
                File.Delete(file);
                File.Delete(backup);
            }
            // Expects one download pass and two verify passes, each reporting 0 and 80 percent,
            // although Verify_Firmware_On_SAA is called only once.
            Assert.Equal(new[] { "download 0", "download 80", "verify 0", "verify 80", "verify 0", "verify 80" }, progress);
            // Backup raises 256 progress events for this adapter.
            Assert.Equal(256, backed_up);
        }

        [Fact]
        public void Download_Latest_Firmware_writes_and_verifies_the_embedded_image()
        {
            UsbiaAdapter usbia = Discover_2x(Plug("usbia-latest", "2.0.17"));
            // Fills the first four EEPROM bytes so the test can see that the download below
            // overwrites them.
            Assert.Equal(SAAStatus.Success, usbia.writeEeprom(0, 4, new byte[] { 1, 2, 3, 4 }));

            usbia.Download_Latest_Firmware(true);

            byte[] back = new byte[4];
            Assert.Equal(SAAStatus.Success, usbia.readEeprom(0, 4, ref back));
            // After Download_Latest_Firmware, those four bytes are expected to read 0xFF.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, back);
        }
    }
}
