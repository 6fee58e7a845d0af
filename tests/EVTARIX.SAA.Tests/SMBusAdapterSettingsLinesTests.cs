/*
 * Checks the bus settings and the signal lines of a discovered adapter. The settings are PEC,
 * speed and bus mode, set one at a time or together through setMajorSettings, along with the
 * parallel-mode check on older firmware. The lines are the control lines, SMBALERT#, reset and
 * write-protect, plus the GPIO read-write call. The test reads each setting or line back after it
 * is set.
 */
using System;
using System.Collections.Generic;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterSettingsLinesTests : StandInTest
    {
        [Fact]
        public void Bus_settings_are_kept_and_reported()
        {
            SMBusAdapter saa = Discover_1x();
            Assert.Equal(SAAStatus.Success, saa.setPecEnabled(true));
            Assert.Equal(SAAStatus.Success, saa.setBusSpeed(SMBusAdapter.BusSpeed.Speed400KHz));
            Assert.Equal(SAAStatus.Success, saa.setBusMode(SMBusAdapter.BusMode.Parallel));
            Assert.True(saa.pecEnabled());
            Assert.Equal(SMBusAdapter.BusSpeed.Speed400KHz, saa.getBusSpeed());
            Assert.Equal(SMBusAdapter.BusMode.Parallel, saa.getBusMode());
            // Parallel mode is switched off again, and getParallelMode agrees.
            Assert.Equal(SAAStatus.Success, saa.setParallelModeIfUpdate(false));
            Assert.False(saa.getParallelMode());

            // The result pairs Orig, the settings before the call, with New, the settings after
            // it. Orig speed is the 400 kHz set above.
            SMBusAdapter.SetMajorResult result = saa.setMajorSettings(SMBusAdapter.BusSpeed.Speed100KHz, false, SMBusAdapter.BusMode.Parallel, false);
            Assert.False(result.Had_Set_Error);
            Assert.True(result.Modified);
            Assert.Equal(SMBusAdapter.BusSpeed.Speed400KHz, result.Orig.Speed);
            Assert.Equal(SMBusAdapter.BusSpeed.Speed100KHz, result.New.Speed);
            Assert.False(result.New.PEC);
            Assert.Equal(SMBusAdapter.BusMode.Parallel, result.New.Mode);

            Assert.Equal(SAAStatus.Success, saa.setMajorSettings(new SMBusAdapter.MajorSettings { Speed = SMBusAdapter.BusSpeed.Speed400KHz }, false));
            Assert.Equal(SMBusAdapter.BusSpeed.Speed400KHz, saa.getMajorSettings().Speed);
            // The UCD ROM settings come out as PEC on and serial mode.
            SMBusAdapter.SetMajorResult rom = saa.setUCDRomSettings();
            Assert.True(rom.New.PEC);
            Assert.Equal(SMBusAdapter.BusMode.Serial, rom.New.Mode);
            Assert.Equal(SAAStatus.Success, saa.setPullUps(SMBusAdapter.ResistorValue.Ohm1k, SMBusAdapter.ResistorValue.Ohm22k));
        }

        [Fact]
        public void Parallel_mode_is_refused_below_firmware_1_0_12()
        {
            SMBusAdapter saa = Discover_1x(Plug("saa-1.0.10", "1.0.10"));

            // Firmware 1.0.10 refuses parallel mode with its own status.
            Assert.Equal(SAAStatus.SAAFirmwareDoesNotSupportParallelMode, saa.setParallelMode(true));

            // With these arguments, the parallel request on old firmware is dropped rather than
            // counted as an error: Mode stays null while the speed is still applied.
            SMBusAdapter.SetMajorResult result = saa.setMajorSettings(SMBusAdapter.BusSpeed.Speed400KHz, null, SMBusAdapter.BusMode.Parallel, true);
            Assert.False(result.Had_Set_Error);
            Assert.Null(result.New.Mode);
            Assert.Equal(SMBusAdapter.BusSpeed.Speed400KHz, result.New.Speed);
        }

        [Fact]
        public void Lines_are_driven_and_read_back()
        {
            List<string> updates = new List<string>();
            EventHandler<SMBusAdapter.ControlLineUpdatedEventArgs> control = (s, e) => updates.Add(e.Msg);
            EventHandler<SMBusAdapter.SMBusAlertLineUpdatedEventArgs> alert = (s, e) => updates.Add(e.Msg);
            SMBusAdapter saa = Discover_1x();
            SMBusAdapter.ControlLineUpdated += control;
            SMBusAdapter.SMBusAlertLineUpdated += alert;
            try
            {
                // a fresh adapter polls the lines before it drives one
                Assert.Equal(SAAStatus.Success, saa.setControl(2, LogicLevel.Low));
                // Only CONTROL2 was driven low, so CONTROL3 still reads high.
                Assert.Equal(LogicLevel.Low, saa.getControl(2).Level);
                Assert.Equal(LogicLevel.High, saa.getControl(3).Level);
                Assert.Equal(SAAStatus.Success, saa.setControl(2, true));
                Assert.Equal(LogicLevel.High, saa.getSignal(1).Level);
                // The overloads without a line number act on CONTROL1, as the "CONTROL1 now Low"
                // update shows.
                Assert.Equal(SAAStatus.Success, saa.setControl(false));
                Assert.Equal(LogicLevel.Low, saa.getControl().Level);
                Assert.Equal(SAAStatus.Success, saa.setControl(LogicLevel.High));
                Assert.Equal(LogicLevel.High, saa.getControl(1).Level);
                Assert.Equal(LogicLevel.High, saa.getSMBusAlert().Level);
            }
            finally
            {
                SMBusAdapter.ControlLineUpdated -= control;
                SMBusAdapter.SMBusAlertLineUpdated -= alert;
            }
            // Updates are reported as "<line> now <level>".
            Assert.Contains("CONTROL2 now Low", updates);
            Assert.Contains("CONTROL2 now High", updates);
            Assert.Contains("CONTROL1 now Low", updates);
            Assert.Contains("SMBALERT# now High", updates);

            LogicLevel level = LogicLevel.High;
            Assert.Equal(SAAStatus.Success, saa.setReset(LogicLevel.Low));
            // getReset fills a ref argument, while getWriteProtect uses out.
            Assert.Equal(SAAStatus.Success, saa.getReset(ref level));
            Assert.Equal(LogicLevel.Low, level);
            Assert.Equal(SAAStatus.Success, saa.setWriteProtect(LogicLevel.Low));
            Assert.Equal(SAAStatus.Success, saa.getWriteProtect(out level));
            Assert.Equal(LogicLevel.Low, level);
            // Both lines are restored high, and getReset confirms it.
            saa.setReset(LogicLevel.High);
            saa.setWriteProtect(LogicLevel.High);
            saa.getReset(ref level);
            Assert.Equal(LogicLevel.High, level);

            byte read = 0;
            Assert.Equal(SAAStatus.Success, saa.gpioReadWrite(0x00, 0x5A, ref read));
            Assert.Equal(SAAStatus.Success, saa.gpioReadWrite(0xF0, 0x00, ref read));
            // 0x50 equals the 0x5A written before, masked with 0xF0.
            Assert.Equal(0x50, read);
            // The test program call only needs to return Success.
            Assert.Equal(SAAStatus.Success, saa.runTestProgram());
        }
    }
}
