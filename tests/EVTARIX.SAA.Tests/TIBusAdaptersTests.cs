using System;
using System.Collections.Generic;
using EVTARIX.Misc;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class TIBusAdaptersTests : StandInTest
    {
        [Fact]
        public void Bus_calls_through_the_facade_read_back()
        {
            using (TIBusAdapters adapters = new TIBusAdapters())
            {
                // Only the adapter plugged in at start is present, so Discover is expected to
                // return 1.
                Assert.Equal(1, adapters.Discover());
                // The same word is given here as two bytes, then below as a hex string and as a
                // byte array; reading it back puts 0xAB first and treats it as the high byte.
                Assert.True(adapters.Write_Word(1, 0x52, 0x10, 0xAB, 0xCD).Success);
                Assert.True(adapters.Write_Word(1, 0x52, 0x11, "0x0102").Success);
                Assert.True(adapters.Write_Word(1, 0x52, 0x12, new byte[] { 3, 4 }).Success);
                Assert.True(adapters.Write_Byte(1, 0x52, 0x13, 0x77).Success);
                Assert.True(adapters.Write_Byte(1, 0x52, 0x14, "88").Success);
                Assert.True(adapters.Write_Block(1, 0x52, 0x15, "0A 0B").Success);
                Assert.True(adapters.Write_Block(1, 0x52, 0x16, new byte[] { 1, 2, 3 }).Success);
                // The count of 1 limits the write to the first of the two bytes, so reading it
                // back gives just {4}.
                Assert.True(adapters.Write_Block(1, 0x52, 0x17, 1, new byte[] { 4, 5 }).Success);
                Assert.True(adapters.Send_Byte(1, 0x52, 0x66).Success);

                IReadWordResult first = adapters.Read_Word(1, 0x52, 0x10);
                Assert.Equal(new byte[] { 0xAB, 0xCD }, first.Bytes);
                Assert.Equal(0xAB, first.Word.Hi_Byte);
                Assert.Equal(0x0102, adapters.Read_Word(1, 0x52, 0x11).Word.To_Uint16());
                Assert.Equal(0x0304, adapters.Read_Word(1, 0x52, 0x12).Word.To_Uint16());
                Assert.Equal(0x77, adapters.Read_Byte(1, 0x52, 0x13).Byte);
                Assert.Equal(0x88, adapters.Read_Byte(1, 0x52, 0x14).Byte);
                Assert.Equal(new byte[] { 0x0A, 0x0B }, adapters.Read_Block(1, 0x52, 0x15).Bytes);
                Assert.Equal(new byte[] { 1, 2, 3 }, adapters.Read_Block(1, 0x52, 0x16).Block.Bytes);
                Assert.Equal(new byte[] { 4 }, adapters.Read_Block(1, 0x52, 0x17).Bytes);
                // Sending 0x12 and 0x34 is expected to answer with the word 0x1234.
                Assert.Equal(0x1234, adapters.Process_Call(1, 0x52, 0x18, 0x12, 0x34).Word.To_Uint16());

                Assert.True(adapters.I2C_Write(1, 0x53, 0x04, new byte[] { 5, 6 }).Success);
                // As with the block write, the count of 1 keeps only the 7.
                Assert.True(adapters.I2C_Write(1, 0x53, 0x05, 1, new byte[] { 7, 8 }).Success);
                Assert.Equal(new byte[] { 5, 6 }, adapters.I2C_Read(1, 0x53, 0x04, 2).Bytes);
                Assert.Equal(new byte[] { 7 }, adapters.I2C_Read(1, 0x53, 0x05, 1).Bytes);
                // The generic writes take the raw bytes; 0xA6 is address 0x53 shifted left one
                // bit, and 0xA7 below is the same address with the low bit set for reading.
                Assert.True(adapters.I2C_Write_Generic(1, "A6 06 01").Success);
                Assert.True(adapters.I2C_Write_Generic(1, new byte[] { 0xA6, 0x07, 2 }).Success);
                // The count of 3 sends A6 08 03 and drops the 9, so the read without a restart
                // that follows is expected to give that 3.
                Assert.True(adapters.I2C_Write_Generic(1, 3, new byte[] { 0xA6, 0x08, 3, 9 }).Success);
                Assert.Equal(new byte[] { 3 }, adapters.I2C_Read_Generic_No_Restart(1, 0xA7, 1).Bytes);
                // The write part {A6, 06} selects register 6 before the read, which gives back the
                // 01 written as a string above.
                Assert.Equal(new byte[] { 1 }, adapters.I2C_Read_Generic(1, 2, new byte[] { 0xA6, 0x06 }, 0xA7, 1).Bytes);
                Assert.Equal(new byte[] { 2 }, adapters.I2C_Read_Generic(1, 2, new byte[] { 0xA6, 0x07 }, 0xA7, 1).Bytes);
                Assert.True(adapters.GPIO_Read_Write(1, 0x00, 0x3C).Success);
                // Expects 0x0C, which is 0x3C written before, masked with 0x0F.
                Assert.Equal(0x0C, adapters.GPIO_Read_Write(1, 0x0F, 0x00).Byte);
            }
        }

        [Fact]
        public void Lines_settings_and_events_go_through_the_facade()
        {
            List<string> events = new List<string>();
            // Not in a using block, because after Dispose the test still reads Num_Adapters and
            // the collected events.
            TIBusAdapters adapters = new TIBusAdapters();
            adapters.RequestComplete += e => events.Add(e.Request + " " + e.Status_String);
            adapters.Warning += e => events.Add("warning #" + e.Adapter_Number);
            adapters.ControlLineUpdated += e => events.Add(e.Message);
            adapters.SMBusAlertLineUpdated += e => events.Add(e.Message);
            adapters.USBDetached += e => events.Add(e.Message);
            adapters.USBReattached += e => events.Add(e.Message);
            try
            {
                adapters.Discover();
                Assert.True(adapters.Is_Attached(1));
                Assert.Equal(new Version(1, 0, 12), adapters.Version(1));
                Assert.Equal("BAD DATA LENGTH", adapters.Status_String(SAAStatus.InvalidLength));
                Assert.True(adapters.Set_Control(1, 3, LogicLevel.Low).Success);
                Assert.Equal(LogicLevel.Low, adapters.Get_Control(1, 3).Level);
                Assert.True(adapters.Set_Control(1, 3, LogicLevel.High).Success);
                Assert.Equal(LogicLevel.High, adapters.Get_Signal(1, 2).Level);
                Assert.Equal(LogicLevel.High, adapters.Get_SMBus_Alert(1).Level);
                Assert.True(adapters.Set_Bus_Speed(1, SMBusAdapter.BusSpeed.Speed400KHz).Success);
                Assert.True(adapters.Set_PEC(1, false).Success);
                // Nothing answers at address 0x00, so the read is expected to end with NACK rather
                // than throw, because Exceptions_On_Error is still off here.
                Assert.Equal("NACK", adapters.Read_Byte(1, 0x00, 0x01).SAA_Status_String);
                // Unplugging and replugging the same pathname is what produces the detached and
                // re-attached messages checked after the try block.
                UsbHid.UsbHid.Unplug(Default_Pathname);
                UsbHid.UsbHid.Plug(Default_Pathname, new Version(1, 0, 12));

                adapters.Exceptions_On_Error = true;
                // With Exceptions_On_Error set, a failed request throws the adapter's
                // RequestException instead of returning a status.
                Assert.Throws<SMBusAdapter.RequestException>(() => adapters.Read_Word(1, 0x7F, 0x01));
                adapters.Exceptions_On_Error = false;
                // Adapter numbers start at 1, so 0 is refused; Assert.Throws requires exactly
                // Exception here, not a subclass.
                Assert.Throws<Exception>(() => adapters.Read_Byte(0, 0x52, 0x01));
                // One past Num_Adapters is refused with a TIException.
                Assert.Throws<TIException>(() => adapters.Read_Byte(adapters.Num_Adapters + 1, 0x52, 0x01));
                adapters.Lock("facade-lock");
                adapters.Release("facade-lock");
            }
            finally
            {
                // Exceptions_On_Error is cleared before Dispose so that later tests start with it
                // off, even when an assertion above fails.
                adapters.Exceptions_On_Error = false;
                adapters.Dispose();
            }
            Assert.Equal(0, adapters.Num_Adapters);
            Assert.Contains("USB #1 CONTROL3 now Low", events);
            Assert.Contains("USB #1 SMBALERT# now High", events);
            Assert.Contains("SetBusSpeed ACK", events);
            Assert.Contains("ReadByte NACK", events);
            // Expects at least one warning naming adapter 1 from the failed requests.
            Assert.Contains("warning #1", events);
            Assert.Contains("USB #1 serial adapter detached", events);
            Assert.Contains("USB #1 serial adapter re-attached", events);

            int before = events.Count;
            // Requests made straight on SMBusAdapter after Dispose must not reach the facade's
            // handlers, so the event count stays the same.
            SMBusAdapter.Discover();
            SMBusAdapter.Adapter.readByte(0x52, 0x01);
            Assert.Equal(before, events.Count);
        }
    }
}
