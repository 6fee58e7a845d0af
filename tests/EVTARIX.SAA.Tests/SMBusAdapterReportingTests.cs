/*
 * Covers what adapters report around requests: the static RequestComplete and Warning events,
 * per-adapter statistics, and RequestException when Exceptions_On_Error is set. It also checks
 * concurrent requests on two adapters, the named Lock and Release pair, and the detach and
 * reattach events on unplug and replug. The events and the flag are static and shared by all
 * adapters and tests. Each test therefore removes its handlers and resets the flag in finally, and
 * some handlers filter by adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterReportingTests : StandInTest
    {
        [Fact]
        public void Requests_are_reported_and_counted()
        {
            List<SMBusAdapter.RequestCompleteEventArgs> done = new List<SMBusAdapter.RequestCompleteEventArgs>();
            EventHandler<SMBusAdapter.RequestCompleteEventArgs> record = (s, e) => done.Add(e);
            SMBusAdapter saa = Discover_1x();
            // Counts start at zero here whatever earlier tests did on the same adapter.
            saa.Clear_Statistics();
            SMBusAdapter.RequestComplete += record;
            try
            {
                saa.writeWord(0x49, 0x02, 0x11, 0x22);
                saa.readWord(0x49, 0x02);
                saa.readWord(0x49, 0x03);
            }
            finally
            {
                SMBusAdapter.RequestComplete -= record;
            }

            // The event fires once per request in call order, including the read of command 0x03,
            // which was never written.
            Assert.Equal(new[] { SMBusAdapter.SAARequestID.WriteWord, SMBusAdapter.SAARequestID.ReadWord, SMBusAdapter.SAARequestID.ReadWord }, done.Select(e => e.Request));
            Assert.Equal((byte)0x49, done[0].SMBus_Address);
            Assert.Equal((byte)0x02, done[1].SMBus_Command);
            Assert.True(done[1].Is_Success);
            // Received is the reply as hex text, here the 0x11, 0x22 word written above.
            Assert.Equal("0x1122", done[1].Received);
            Assert.Equal(1, saa.Statistics.numWriteWord);
            Assert.Equal(2, saa.Statistics.numReadWord);
            saa.Clear_Statistics();
            Assert.Equal(0, saa.Statistics.numReadWord);
        }

        [Fact]
        public void Bad_addresses_fail_with_a_warning_or_an_exception()
        {
            List<string> warnings = new List<string>();
            EventHandler<SMBusAdapter.WarningEventArgs> record = (s, e) => warnings.Add(e.Message);
            SMBusAdapter saa = Discover_1x();
            SMBusAdapter.Warning += record;
            try
            {
                // 128 is outside the 7-bit address range of 0 to 127, so it is refused as an
                // invalid address.
                Assert.Equal(SAAStatus.InvalidAddress, saa.sendByte(128, 0x01));
                // Addresses 0x7F and 0x00 answer with a NACK, reported as InvalidResponse.
                Assert.Equal(SAAStatus.InvalidResponse, saa.readByte(0x7F, 0x01).SAA_Status);
                Assert.Equal("NACK", saa.readByte(0x00, 0x01).SAA_Status_String);

                SMBusAdapter.Exceptions_On_Error = true;
                // With the flag set, the same kind of failure is thrown as a RequestException that
                // carries the status and the request ID.
                SMBusAdapter.RequestException thrown = Assert.Throws<SMBusAdapter.RequestException>(() => saa.readWord(0x03, 0x01));
                Assert.Equal(SAAStatus.InvalidResponse, thrown.Status);
                Assert.Equal(SMBusAdapter.SAARequestID.ReadWord, thrown.Request);
            }
            finally
            {
                SMBusAdapter.Exceptions_On_Error = false;
                SMBusAdapter.Warning -= record;
            }
            // One warning for each of the four failed requests, including the one that threw.
            Assert.Equal(4, warnings.Count);
            // Warning text ends with "error: " followed by the status string.
            Assert.EndsWith("error: BAD SMBUS ADDRESS", warnings[0]);
            Assert.EndsWith("error: NACK", warnings[1]);
        }

        [Fact]
        public async Task Threads_on_two_adapters_or_on_one_get_their_own_answers()
        {
            string pathname = Plug("saa-threads", "1.0.12");
            // The same address and command get different words on each adapter, so a reply
            // delivered to the wrong adapter would change the value.
            SMBusAdapter second = Discover_1x(pathname), first = SMBusAdapter.Adapters.Find(a => a.USB_Pathname == Default_Pathname);
            first.writeWord(0x4E, 0x01, 0x11, 0x11);
            second.writeWord(0x4E, 0x01, 0x22, 0x22);
            first.writeByte(0x4E, 0x02, 0x33);
            // Each request runs on a thread of its own, so the three overlap.
            Func<Func<bool>, Task<int>> wrong_answers = request => Task.Factory.StartNew(() => Enumerable.Range(0, 5000).Count(i => !request()), TaskCreationOptions.LongRunning);

            // Each task counts wrong answers over 5000 requests, and all three counts must be
            // zero.
            Assert.Equal(new[] { 0, 0, 0 }, await Task.WhenAll(
                wrong_answers(() => first.readWord(0x4E, 0x01).Data.To_Uint16() == 0x1111),
                wrong_answers(() => second.readWord(0x4E, 0x01).Data.To_Uint16() == 0x2222),
                wrong_answers(() => first.readByte(0x4E, 0x02).Byte == 0x33)));
        }

        [Fact]
        public void Lock_holds_off_another_thread_until_Release()
        {
            SMBusAdapter.Lock("saa-test-lock");
            Task other = Task.Run(() => { SMBusAdapter.Lock("saa-test-lock"); SMBusAdapter.Release("saa-test-lock"); });
            // The other thread blocks on the same name, so the 200 ms wait times out while this
            // thread holds the lock.
            bool finished_while_locked = other.Wait(200);
            SMBusAdapter.Release("saa-test-lock");

            Assert.False(finished_while_locked);
            // After Release the waiting thread gets the lock and finishes.
            Assert.True(other.Wait(5000));
        }

        [Fact]
        public void Unplugged_adapter_is_detached_and_gets_its_settings_again_when_plugged_back()
        {
            string pathname = Plug("saa-replug", "1.0.12");
            SMBusAdapter saa = Discover_1x(pathname);
            // These settings are set before the unplug so the replug can be seen sending them
            // again.
            saa.setBusSpeed(SMBusAdapter.BusSpeed.Speed400KHz);
            saa.setPecEnabled(true);
            List<string> seen = new List<string>();
            // The events are static and other adapters exist, so each handler keeps only this
            // adapter's events.
            EventHandler<SMBusAdapter.USBDetachedEventArgs> detached = (s, e) => { if (e.Adapter == saa) seen.Add(e.Msg); };
            EventHandler<SMBusAdapter.USBReattachedEventArgs> reattached = (s, e) => { if (e.Adapter == saa) seen.Add(e.Msg); };
            EventHandler<SMBusAdapter.RequestCompleteEventArgs> done = (s, e) => { if (e.Adapter == saa) seen.Add(e.Request + " " + e.Status_String); };
            SMBusAdapter.USBDetached += detached;
            SMBusAdapter.USBReattached += reattached;
            SMBusAdapter.RequestComplete += done;
            try
            {
                UsbHid.UsbHid.Unplug(pathname);
                Assert.False(saa.Is_Attached);
                // While unplugged, requests fail with AdapterDetached instead of reaching a
                // device.
                Assert.Equal(SAAStatus.AdapterDetached, saa.readByte(0x4A, 0x01).SAA_Status);
                UsbHid.UsbHid.Plug(pathname, new Version(1, 0, 12));
                Assert.True(saa.Is_Attached);
                Assert.Equal(SAAStatus.Success, saa.readByte(0x4A, 0x01).SAA_Status);
            }
            finally
            {
                SMBusAdapter.USBDetached -= detached;
                SMBusAdapter.USBReattached -= reattached;
                SMBusAdapter.RequestComplete -= done;
            }
            // On replug the speed and PEC settings are sent again before the re-attached event,
            // and only then does the read succeed.
            Assert.Equal(new[] { "USB SAA detached", "ReadByte SAA DETACHED", "SetBusSpeed ACK", "SetPecMode ACK", "USB SAA re-attached", "ReadByte ACK" }, seen);
        }

        [Fact]
        public void Rediscovered_adapter_reports_an_unplug_once()
        {
            string pathname = Plug("saa-rediscover", "1.0.12");
            int detached = 0;
            EventHandler<SMBusAdapter.USBDetachedEventArgs> count = (s, e) => { if (e.Adapter.USB_Pathname == pathname) detached++; };
            // Discovering twice must not leave two adapter objects on one pathname.
            SMBusAdapter.Discover();
            SMBusAdapter.Discover();
            SMBusAdapter.USBDetached += count;
            try
            {
                UsbHid.UsbHid.Unplug(pathname);
            }
            finally
            {
                SMBusAdapter.USBDetached -= count;
            }
            // Exactly one detach report for the unplugged pathname after two discoveries.
            Assert.Equal(1, detached);
        }
    }
}
