/*
 * Checks two offline adapters through the ISMBusAdapter surface. SMBusOfflineAdapter reports
 * itself offline and detached and answers each bus call tried here with SimulatedError.
 * SMBusOfflineAdapter2 returns Success for writes and raises its own RequestComplete event with
 * the bytes each write would have put on the bus. Its reads still fail, and it keeps whatever
 * major settings it is given. Each test builds a fresh adapter, so nothing carries over between
 * tests.
 */
using System.Collections.Generic;
using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class OfflineAdapterTests
    {
        [Fact]
        public void Offline_adapter_fails_every_bus_call()
        {
            ISMBusAdapter offline = new SMBusOfflineAdapter();
            byte[] block;

            Assert.True(offline.Is_Offline);
            Assert.False(offline.Is_Attached);
            Assert.Equal(SAAStatus.SimulatedError, offline.readByte(0x10, 0x01).SAA_Status);
            Assert.Equal(SAAStatus.SimulatedError, offline.readWord(0x10, 0x01).SAA_Status);
            Assert.Equal(SAAStatus.SimulatedError, offline.readBlock(0x10, 0x01, out block, true));
            // The out array comes back empty rather than null (Assert.Empty would fail on null),
            // so callers can read block.Length after a failed read.
            Assert.Empty(block);
            Assert.Equal(SAAStatus.SimulatedError, offline.writeWord(0x10, 0x01, 1, 2));
            Assert.Equal(SAAStatus.SimulatedError, offline.writeBlock(0x10, 0x01, 1, new byte[] { 1 }, true));
            Assert.Equal(SAAStatus.SimulatedError, offline.setControl(2, true));
            Assert.Equal(SAAStatus.SimulatedError, offline.setBusSpeed(SMBusAdapter.BusSpeed.Speed400KHz));
            // The offline failure is reported inside the SetMajorResult through Had_Set_Error, not
            // through a status or an exception.
            Assert.True(offline.setMajorSettings(null, true, null, false).Had_Set_Error);
            // The alert query returns null instead of a result that carries a status.
            Assert.Null(offline.getSMBusAlert());
        }

        [Fact]
        public void Offline2_records_writes_and_reports_success()
        {
            SMBusOfflineAdapter2 offline = new SMBusOfflineAdapter2();
            List<SMBusAdapter.RequestCompleteEventArgs> recorded = new List<SMBusAdapter.RequestCompleteEventArgs>();
            // RequestComplete here is an instance event, so this handler sees only this adapter's
            // requests, in call order.
            offline.RequestComplete += (s, e) => recorded.Add(e);

            Assert.Equal(SAAStatus.Success, offline.writeWord(0x10, 0x21, 0x12, 0x34));
            Assert.Equal(SAAStatus.Success, offline.writeBlock(0x11, 0x22, 2, new byte[] { 1, 2, 3 }));
            Assert.Equal(SAAStatus.Success, offline.sendByte(0x12, 0x23));
            Assert.Equal(SAAStatus.SimulatedError, offline.readByte(0x10, 0x21).SAA_Status);

            Assert.Equal(new[] { SMBusAdapter.SAARequestID.WriteWord, SMBusAdapter.SAARequestID.BlockWrite, SMBusAdapter.SAARequestID.SendByte }, recorded.Select(e => e.Request));
            // The third value argument is the high byte: writeWord(..., 0x12, 0x34) records its
            // data with the low byte first, as { 0x34, 0x12 }.
            Assert.Equal(new byte[] { 0x34, 0x12 }, recorded[0].SMBus_Data);
            // The count argument of 2, not the three-byte array, decides how much is recorded.
            Assert.Equal(new byte[] { 1, 2 }, recorded[1].SMBus_Data);
            Assert.Equal((byte)0x11, recorded[1].SMBus_Address);
            Assert.Equal((byte)0x23, recorded[2].SMBus_Command);
            Assert.True(recorded.All(e => e.Is_Success));
        }

        [Fact]
        public void Offline2_keeps_the_major_settings_it_is_given()
        {
            ISMBusAdapter offline = new SMBusOfflineAdapter2();

            SMBusAdapter.SetMajorResult result = offline.setMajorSettings(SMBusAdapter.BusSpeed.Speed400KHz, true, null, false);

            Assert.Equal(SMBusAdapter.BusSpeed.Speed400KHz, result.New.Speed);
            Assert.True(result.New.PEC);
            Assert.True(result.Modified);
            // This overload takes a MajorSettings object and returns only a status, and the next
            // getMajorSettings call shows PEC switched from true back to false.
            Assert.Equal(SAAStatus.Success, offline.setMajorSettings(new SMBusAdapter.MajorSettings { PEC = false }, false));
            Assert.False(offline.getMajorSettings().PEC);
        }
    }
}
