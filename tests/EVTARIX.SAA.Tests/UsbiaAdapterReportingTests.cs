/*
 * Checks what UsbiaAdapter reports around its requests: it raises static events for each request,
 * for warnings and for unplugging and replugging, and it keeps per-adapter statistics. The tests
 * also check that requests from several threads get their own answers, and that rediscovery does
 * not double the detach event. Handlers are added inside each test and removed in finally, because
 * the events are shared by every adapter and every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class UsbiaAdapterReportingTests : StandInTest
    {
        [Fact]
        public void Requests_are_reported_counted_and_an_unplug_is_seen()
        {
            string pathname = Plug("usbia-report", "2.0.17");
            UsbiaAdapter usbia = Discover_2x(pathname);
            // The bus speed is set before the handlers are added, and the statistics are cleared
            // after it, so neither shows in the counts checked at the end.
            usbia.setBusSpeed(UsbiaAdapter.BusSpeed.Speed400KHz);
            usbia.Clear_Statistics();
            List<string> seen = new List<string>();
            // Every handler filters on this adapter, because the events are static and other
            // adapters may raise them.
            EventHandler<UsbiaAdapter.RequestCompleteEventArgs> done = (s, e) => { if (e.Adapter == usbia) seen.Add(e.Request + " " + e.Status_String); };
            EventHandler<UsbiaAdapter.WarningEventArgs> warning = (s, e) => { if (e.Adapter == usbia) seen.Add("warning"); };
            EventHandler<UsbiaAdapter.USBDetachedEventArgs> detached = (s, e) => { if (e.Adapter == usbia) seen.Add(e.Msg); };
            EventHandler<UsbiaAdapter.USBReattachedEventArgs> reattached = (s, e) => { if (e.Adapter == usbia) seen.Add(e.Msg); };
            UsbiaAdapter.RequestComplete += done;
            UsbiaAdapter.Warning += warning;
            UsbiaAdapter.USBDetached += detached;
            UsbiaAdapter.USBReattached += reattached;
            try
            {
                Assert.Equal(SAAStatus.Success, usbia.writeByte(0x4D, 0x01, 0x42));
                // Nothing answers at 0x7F, so the read is expected to return InvalidResponse,
                // which is reported as NACK followed by a warning.
                Assert.Equal(SAAStatus.InvalidResponse, usbia.readByte(0x7F, 0x01).SAA_Status);
                Assert.Equal(SAAStatus.InvalidLength, usbia.writeBlock(0x4D, 0x02, 241, new byte[241]));
                UsbiaAdapter.Exceptions_On_Error = true;
                // Address 200 is refused as InvalidAddress, and with Exceptions_On_Error set, the
                // status arrives inside the thrown RequestException.
                Assert.Equal(SAAStatus.InvalidAddress, Assert.Throws<UsbiaAdapter.RequestException>(() => usbia.readWord(200, 0x01)).Status);
                UsbiaAdapter.Exceptions_On_Error = false;

                UsbHid.UsbHid.Unplug(pathname);
                Assert.Equal(SAAStatus.AdapterDetached, usbia.readByte(0x4D, 0x01).SAA_Status);
                UsbHid.UsbHid.Plug(pathname, new Version(2, 0, 17));
                Assert.Equal(0x42, usbia.readByte(0x4D, 0x01).Byte);
            }
            finally
            {
                UsbiaAdapter.Exceptions_On_Error = false;
                UsbiaAdapter.RequestComplete -= done;
                UsbiaAdapter.Warning -= warning;
                UsbiaAdapter.USBDetached -= detached;
                UsbiaAdapter.USBReattached -= reattached;
            }
            // Each failed request is expected to raise RequestComplete and then a warning. A
            // setBusSpeed request is expected between the failed read and the re-attached message,
            // although the only setBusSpeed call is made before the handlers are added.
            Assert.Equal(new[] {
                "smbusWriteByte ACK", "smbusReadByte NACK", "warning", "smbusBlockWrite BAD DATA LENGTH", "warning",
                "smbusReadWord BAD SMBUS ADDRESS", "warning", "USB SAA detached", "smbusReadByte SAA DETACHED", "warning",
                "setBusSpeed ACK", "USB SAA re-attached", "smbusReadByte ACK" }, seen);
            // readByte was called three times, yet only one read is expected in the count.
            Assert.Equal(1, usbia.Statistics.numWriteByte);
            Assert.Equal(1, usbia.Statistics.numReadByte);
        }

        [Fact]
        public async Task Threads_on_two_adapters_or_on_one_get_their_own_answers()
        {
            string other = Plug("usbia-threads-2", "2.0.17");
            // Both adapters come from the one discovery made by Discover_2x, so the second one is
            // looked up in the list rather than discovered again.
            UsbiaAdapter first = Discover_2x(Plug("usbia-threads-1", "2.0.17")), second = UsbiaAdapter.Adapters.Find(a => a.USB_Pathname == other);
            first.writeWord(0x4E, 0x01, 0x11, 0x11);
            second.writeWord(0x4E, 0x01, 0x22, 0x22);
            first.writeByte(0x4E, 0x02, 0x33);
            // Each request runs on a thread of its own, so the three overlap.
            Func<Func<bool>, Task<int>> wrong_answers = request => Task.Factory.StartNew(() => Enumerable.Range(0, 5000).Count(i => !request()), TaskCreationOptions.LongRunning);

            // Two of the three loops share the first adapter, so its answers must not be swapped
            // between the word read and the byte read.
            Assert.Equal(new[] { 0, 0, 0 }, await Task.WhenAll(
                wrong_answers(() => first.readWord(0x4E, 0x01).Data.To_Uint16() == 0x1111),
                wrong_answers(() => second.readWord(0x4E, 0x01).Data.To_Uint16() == 0x2222),
                wrong_answers(() => first.readByte(0x4E, 0x02).Byte == 0x33)));
        }

        [Fact]
        public void Rediscovered_adapter_reports_an_unplug_once()
        {
            string pathname = Plug("usbia-rediscover", "2.0.17");
            int detached = 0;
            // Filters on the pathname, because after rediscovery the adapter object that raises
            // the event may be another instance.
            EventHandler<UsbiaAdapter.USBDetachedEventArgs> count = (s, e) => { if (e.Adapter.USB_Pathname == pathname) detached++; };
            UsbiaAdapter.Discover();
            // Discovering twice must not leave two adapters watching the same pathname, or the
            // unplug below would be counted twice.
            UsbiaAdapter.Discover();
            UsbiaAdapter.USBDetached += count;
            try
            {
                UsbHid.UsbHid.Unplug(pathname);
            }
            finally
            {
                UsbiaAdapter.USBDetached -= count;
            }
            Assert.Equal(1, detached);
        }
    }
}
