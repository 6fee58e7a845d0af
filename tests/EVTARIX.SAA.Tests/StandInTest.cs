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
        /// <summary>
        /// The adapter plugged in at start with the default SAA_ADAPTERS.
        /// </summary>
        protected const string Default_Pathname = "/dev/hidraw0";

        private List<string> Plugged = new List<string>();
        private bool Replug_Default = false;

        protected string Plug(string pathname, string firmware)
        {
            UsbHid.UsbHid.Plug(pathname, new Version(firmware));
            Plugged.Add(pathname);
            return pathname;
        }

        /// <summary>
        /// Unplugs the adapter plugged in at start; it is plugged back in after the test.
        /// </summary>
        protected void Unplug_Default()
        {
            UsbHid.UsbHid.Unplug(Default_Pathname);
            Replug_Default = true;
        }

        /// <summary>
        /// Discovers the adapters as 1.x ones and gives the one with the pathname, by default the
        /// one plugged in at start.
        /// </summary>
        protected static SMBusAdapter Discover_1x(string pathname = Default_Pathname)
        {
            SMBusAdapter.Discover();
            return SMBusAdapter.Adapters.Find(a => a.USB_Pathname == pathname);
        }

        protected static UsbiaAdapter Discover_2x(string pathname)
        {
            UsbiaAdapter.Discover();
            return UsbiaAdapter.Adapters.Find(a => a.USB_Pathname == pathname);
        }

        public virtual void Dispose()
        {
            foreach (string pathname in Plugged) UsbHid.UsbHid.Unplug(pathname);
            if (Replug_Default) UsbHid.UsbHid.Plug(Default_Pathname, new Version(1, 0, 12));
            SMBusAdapter.Undiscover();
            UsbiaAdapter.Undiscover();
        }
    }
}
