/*
 * Checks that Discover counts the default adapter and one more plugged in by the test. It numbers
 * them 1 and 2 in list order and makes the first one the default Adapter. Undiscover then empties
 * the list and clears Adapter.
 */
using EVTARIX.SAA;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class SMBusAdapterDiscoveryTests : StandInTest
    {
        [Fact]
        public void Discover_numbers_the_attached_adapters_from_1()
        {
            string second = Plug("saa-discover", "1.0.12");

            Assert.Equal(2, SMBusAdapter.Discover());

            Assert.Equal(2, SMBusAdapter.Num_Adapters);
            Assert.Same(SMBusAdapter.Adapters[0], SMBusAdapter.Adapter);
            Assert.Equal(new[] { 1, 2 }, SMBusAdapter.Adapters.ConvertAll(a => a.Number));
            Assert.Equal(new[] { Default_Pathname, second }, SMBusAdapter.Adapters.ConvertAll(a => a.USB_Pathname));
            Assert.True(SMBusAdapter.Adapters[1].Is_Attached);
            Assert.Contains(second, SMBusAdapter.Adapters[1].ToString());

            SMBusAdapter.Undiscover();
            Assert.Equal(0, SMBusAdapter.Num_Adapters);
            Assert.Null(SMBusAdapter.Adapter);
        }
    }
}
