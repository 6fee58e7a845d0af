using System;
using System.Collections.Generic;
using EVTARIX.SAA;
using EVTARIX.UsbHid;
using Xunit;

// The adapter lists and the stand-in's adapters are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVTARIX.SAA.Tests
{
    /// <summary>
    /// Base of the tests that drive stand-in adapters: the adapter of SAA_ADAPTERS (1.0.12 by
    /// default) is always plugged in; adapters a test plugs in are unplugged after it.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        private List<string> Plugged = new List<string>();

        protected string Plug(string pathname, string firmware)
        {
            UsbHid.UsbHid.Plug(pathname, new Version(firmware));
            Plugged.Add(pathname);
            return pathname;
        }

        /// <summary>
        /// Discovers the 1.x adapters; the first is the one plugged in at start.
        /// </summary>
        protected static SMBusAdapter Discover_1x()
        {
            SMBusAdapter.Discover();
            return SMBusAdapter.Adapter;
        }

        protected static UsbiaAdapter Discover_2x(string pathname)
        {
            UsbiaAdapter.Discover();
            return UsbiaAdapter.Adapters.Find(a => a.USB_Pathname == pathname);
        }

        public virtual void Dispose()
        {
            foreach (string pathname in Plugged) UsbHid.UsbHid.Unplug(pathname);
            SMBusAdapter.Undiscover();
            UsbiaAdapter.Undiscover();
        }
    }
}
