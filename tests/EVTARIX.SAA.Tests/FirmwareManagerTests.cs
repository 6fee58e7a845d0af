using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class FirmwareManagerTests : StandInTest
    {
        [Fact]
        public void Finds_updates_and_backs_up_a_1x_adapter()
        {
            FirmwareManager manager = new FirmwareManager();
            List<string> progress = new List<string>();
            manager.OnProgressStart += () => progress.Add("start");
            manager.OnProgress += e => { if (!progress.Contains(e.Message)) progress.Add(e.Message); };
            manager.OnProgressComplete += () => progress.Add("complete");
            manager.OnProgressError += message => progress.Add("error " + message);
            byte[] image = Enumerable.Range(0, 64).Select(i => (byte)(200 - i)).ToArray();
            string file = Path.GetTempFileName(), backup = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, image);

                Assert.Equal(new Version(1, 0, 12), manager.FindAdapter());
                Assert.Equal(FirmwareManager.AdapterGroup.DigitalPower, manager.Group);
                Assert.True(manager.LoadImage(file));
                Assert.True(manager.UpdateFirmware());
                Assert.True(manager.BackupFirmware(backup));

                Assert.Equal(image, File.ReadAllBytes(backup).Take(64));
                manager.Disconnect();
                Assert.Equal(0, SMBusAdapter.Num_Adapters);
                Assert.Equal(0, UsbiaAdapter.Num_Adapters);
            }
            finally
            {
                File.Delete(file);
                File.Delete(backup);
            }
            Assert.Equal(new[] {
                "start", "complete", "start", "Updating EEPROM, DO NOT UNPLUG USB!!!", "Verifying EEPROM, DO NOT UNPLUG USB!!!", "complete",
                "start", "Backing Up EEPROM, DO NOT UNPLUG USB!!!", "complete" }, progress);
        }

        [Fact]
        public void Finds_a_2x_adapter_sets_its_ID_and_reports_its_unplugging()
        {
            Unplug_Default();
            string pathname = Plug("manager-2x", "2.0.17");
            FirmwareManager manager = new FirmwareManager();
            List<string> usb = new List<string>();
            manager.OnUsbAdpaterDetached += () => usb.Add("detached");
            manager.OnUsbAdapterReattached += () => usb.Add("reattached");

            Assert.Equal(new Version(2, 0, 17), manager.FindAdapter());
            Assert.Equal(FirmwareManager.AdapterGroup.BMS, manager.Group);
            Assert.Equal(0x1234, manager.SetAdapterID(0x1234));
            Assert.Equal(0x1234, manager.GetAdapterID());
            UsbHid.UsbHid.Unplug(pathname);
            UsbHid.UsbHid.Plug(pathname, new Version(2, 0, 17));

            Assert.Equal(new[] { "detached", "detached", "reattached", "reattached" }, usb);
        }

        [Fact]
        public void Without_an_adapter_nothing_is_found_or_updated_and_large_images_are_refused()
        {
            Unplug_Default();
            FirmwareManager manager = new FirmwareManager();
            List<string> errors = new List<string>();
            manager.OnProgressError += message => errors.Add(message);
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, new byte[8193]);

                Assert.Null(manager.FindAdapter());
                Assert.Equal(FirmwareManager.AdapterGroup.None, manager.Group);
                Assert.False(manager.LoadImage(file));
                Assert.False(manager.UpdateFirmware());
                File.WriteAllBytes(file, new byte[16]);
                Assert.True(manager.LoadImage(file));
                Assert.False(manager.UpdateFirmware());
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal(new[] { "Firmware hex file is too large.", "No image loaded!", "No adapter found!" }, errors);
        }
    }
}
