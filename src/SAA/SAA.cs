/*
 * Turns an adapter status into a short uppercase label for display, and maps each known status to
 * a fixed text.
 */
using System;
using EVTARIX.UsbHid;
using EVTARIX.Misc;

namespace EVTARIX.SAA
{
/// <summary>
/// This class encapsulates static methods that are related to the HID encapsulations
/// (SAA_HID)
/// </summary>
public static class SAA
{
    public static string Status( SAAStatus? status )
    {
        switch( status )
        {
            // Success shows as ACK and InvalidResponse as NACK, in bus acknowledge terms.
            case SAAStatus.Success: return "ACK";
            case SAAStatus.InvalidResponse: return "NACK";
            case SAAStatus.Skipped: return "SKIPPED, DEPENDENCY NOT MET";
            case SAAStatus.InvalidLength: return "BAD DATA LENGTH";
            case SAAStatus.AdapterDetached: return "SAA DETACHED";
            case SAAStatus.DriverError: return "USB/SAA ERROR";
            case SAAStatus.GeneralFailure: return "OTHER ERROR";
            case SAAStatus.InvalidAddress: return "BAD SMBUS ADDRESS";
            case SAAStatus.SimulatedError: return "SIMULATED ERROR";
            case SAAStatus.BadEncoding: return "DECODE ERROR";
            case SAAStatus.WriteReadBackMismatch: return "WRITE VERIFICATION READ BACK MISMATCH";
            case SAAStatus.WriteReadBackNACKed: return "WRITE VERIFICATION READ BACK FAILED";
            // A status without its own case falls back to its enum name in upper case. A null
            // status gives UNKNOWN.
            default: return status!=null ? status.ToString().ToUpper() : "UNKNOWN";
        }
    }
}


}
