/*
 * Covers firmware handling on a discovered adapter. It checks the reported version and the upgrade
 * and parallel-mode flags that follow from it. It reads an image file, then downloads, verifies
 * and backs it up while counting progress events. It also writes the embedded latest image and
 * checks the length limits on raw EEPROM transfers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterFirmwareTests : StandInTest
    {
        [Fact]
        public void Version_tells_which_upgrades_apply()
        {
            // Discover_1x returns the adapter plugged at the given pathname, while
            // SMBusAdapter.Adapter stays the default adapter at 1.0.12.
            SMBusAdapter old = Discover_1x(Plug("saa-1.0.4", "1.0.4")), current = SMBusAdapter.Adapter;

            Assert.Equal(new Version(1, 0, 12), current.Version);
            Assert.False(current.Firmware_Upgrade_Required);
            Assert.False(current.Firmware_Upgrade_Recommended);
            Assert.True(current.Firmware_Supports_Parallel_Mode);
            List<string> received = new List<string>();
            EventHandler<SMBusAdapter.RequestCompleteEventArgs> record = (s, e) => received.Add(e.Received);
            SMBusAdapter.RequestComplete += record;
            try
            {
                // getVersion queries the adapter and reports the version text through the static
                // RequestComplete event, so the handler is removed in finally to keep it from
                // firing during later tests.
                Assert.Equal(new Version(1, 0, 4), old.getVersion());
            }
            finally
            {
                SMBusAdapter.RequestComplete -= record;
            }
            Assert.Equal(new[] { "1.0.4" }, received);
            // Version 1.0.4 both needs and is advised to take an upgrade and lacks parallel mode,
            // while 1.0.12 has none of these flags set.
            Assert.True(old.Firmware_Upgrade_Required);
            Assert.True(old.Firmware_Upgrade_Recommended);
            Assert.False(old.Firmware_Supports_Parallel_Mode);
        }

        [Fact]
        public void Firmware_file_downloads_verifies_and_backs_up()
        {
            SMBusAdapter saa = Discover_1x();
            // A 100-byte image of multiples of 3, wrapping past 255, so a shifted or dropped byte
            // changes the comparison.
            byte[] image = Enumerable.Range(0, 100).Select(i => (byte)(i * 3)).ToArray();
            string file = Path.GetTempFileName(), backup = Path.GetTempFileName();
            List<int> downloaded = new List<int>(), verified = new List<int>();
            int backed_up = 0;
            saa.FirmwareDownloadProgress += (s, e) => downloaded.Add(e.Percent_Complete);
            saa.FirmwareVerifyProgress += (s, e) => verified.Add(e.Percent_Complete);
            saa.FirmwareBackupProgress += (s, e) => backed_up++;
            try
            {
                File.WriteAllBytes(file, image);
                Assert.Equal(image, saa.Read_Firmware_Image(file));

                saa.Download_Firmware(file, true);
                Assert.True(saa.Backup_Firmware(backup));

                byte[] eeprom = File.ReadAllBytes(backup);
                // The backup holds the whole 8192-byte EEPROM, of which the first 100 bytes are
                // the downloaded image.
                Assert.Equal(8192, eeprom.Length);
                Assert.Equal(image, eeprom.Take(100));
            }
            finally
            {
                File.Delete(file);
                File.Delete(backup);
            }
            // The progress values are 0, 32, 64 and 96: each is reported before a 32-byte chunk,
            // and offset/100 of a 100-byte image equals the percent.
            Assert.Equal(new[] { 0, 32, 64, 96 }, downloaded);
            Assert.Equal(new[] { 0, 32, 64, 96 }, verified);
            // 8192 bytes backed up in 32-byte chunks gives 256 progress events.
            Assert.Equal(256, backed_up);
        }

        [Fact]
        public void Download_Latest_Firmware_writes_and_verifies_the_embedded_image()
        {
            SMBusAdapter saa = Discover_1x();
            Assert.Equal(SAAStatus.Success, saa.writeEeprom(0, 4, new byte[] { 1, 2, 3, 4 }));

            saa.Download_Latest_Firmware(true);

            byte[] back = new byte[4];
            Assert.Equal(SAAStatus.Success, saa.readEeprom(0, 4, ref back));
            // The latest image replaces the four bytes written at offset 0 above.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, back);
        }

        [Fact]
        public void Verify_throws_on_a_differing_image_and_EEPROM_transfers_are_bounded()
        {
            SMBusAdapter saa = Discover_1x();
            Assert.Equal(SAAStatus.Success, saa.writeEeprom(0, 2, new byte[] { 1, 2 }));

            Exception failed = Assert.Throws<Exception>(() => saa.Verify_Firmware_On_SAA(new byte[] { 1, 3 }));
            // The EEPROM holds { 1, 2 } and the image is { 1, 3 }, so the first difference is at
            // offset 1, which the message names.
            Assert.Contains("offset 1", failed.Message);

            byte[] data = new byte[33];
            // A 33-byte EEPROM write is refused with InvalidLength.
            Assert.Equal(SAAStatus.InvalidLength, saa.writeEeprom(0, 33, data));
            // 8180 + 13 = 8193 runs one byte past the 8192-byte EEPROM, so even a short read there
            // is refused.
            Assert.Equal(SAAStatus.InvalidLength, saa.readEeprom(8180, 13, ref data));
        }
    }
}
