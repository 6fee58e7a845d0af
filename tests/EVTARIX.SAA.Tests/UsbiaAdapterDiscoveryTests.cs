/*
 * Checks that two 2.x adapters can be ordered by the serial numbers written to them, both after
 * discovery with SortAdapters and through Discover(true). It also checks that Undiscover empties
 * the list.
 */
using System.Linq;
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class UsbiaAdapterDiscoveryTests : StandInTest
    {
        [Fact]
        public void Discover_sorted_orders_adapters_by_serial_number()
        {
            string first = Plug("usbia-sort-a", "2.0.17"), second = Plug("usbia-sort-b", "2.0.17");
            string[] both = { first, second };
            // Expects three adapters: the one plugged in at start plus the two plugged in here.
            Assert.Equal(3, UsbiaAdapter.Discover());
            Assert.Equal(SAAStatus.Success, UsbiaAdapter.Adapters[1].SetSerialNumber(300));
            Assert.Equal(SAAStatus.Success, UsbiaAdapter.Adapters[2].SetSerialNumber(20));
            ushort id = 0;
            Assert.Equal(SAAStatus.Success, UsbiaAdapter.Adapters[1].GetSerialNumber(ref id));
            Assert.Equal(300, id);

            UsbiaAdapter.SortAdapters();
            // The adapter given serial 20 must now come before the one given 300; Where drops the
            // adapter plugged in at start.
            Assert.Equal(new[] { second, first }, UsbiaAdapter.Adapters.Select(a => a.USB_Pathname).Where(both.Contains));

            UsbiaAdapter.Discover(true);
            UsbiaAdapter[] sorted = UsbiaAdapter.Adapters.Where(a => both.Contains(a.USB_Pathname)).ToArray();
            Assert.Equal(new[] { second, first }, sorted.Select(a => a.USB_Pathname));
            Assert.Equal(new[] { 20, 300 }, sorted.Select(a => a.SerialNumber));
            // After sorted rediscovery, Number is expected to be 3 and then 2 in list order, so it
            // does not follow the position in the list.
            Assert.Equal(new[] { 3, 2 }, sorted.Select(a => a.Number));

            UsbiaAdapter.Undiscover();
            Assert.Equal(0, UsbiaAdapter.Num_Adapters);
            Assert.Null(UsbiaAdapter.Adapter);
        }
    }
}
