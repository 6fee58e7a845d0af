/*
 * Internal subclass of UsbiaAdapter's reattach event arguments that adds no members.
 */
namespace EVTARIX.SAA.Classes
{
    internal class UsbEventArgs : UsbiaAdapter.USBReattachedEventArgs
    {
        public UsbEventArgs()
        {
        }
    }
}
