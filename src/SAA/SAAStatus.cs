/*
 * Defines the status codes returned by adapter operations, with Success as zero, and delegates for
 * adapter detach and reattach and for progress start, indication, completion and error reporting.
 */
using System;
using System.Runtime.InteropServices;
using EVTARIX;

namespace EVTARIX.SAA {
  [Serializable()]
  [ComVisible(true)]
  [Guid("530BFFDE-43E1-424d-9E0E-CFF4F0E07115")]
  public enum SAAStatus {
    Success = 0,
    InvalidResponse = 1,
    GeneralFailure = 2,
    InvalidAddress = 3,
    InvalidLength = 4,
    DriverError = 5,
    SAAFirmwareDoesNotSupportParallelMode = 6,
    AdapterDetached = 7,
    UnsupportedFeature = 8,
    SimulatedError = 9,
    Skipped = 10,
    BadEncoding = 11,
    Invalid = 12,
    WriteReadBackNACKed = 13,
    WriteReadBackMismatch = 14,
    /// <summary>
    /// The only negative code, while all others run contiguously from 0 to 14.
    /// </summary>
    InvalidAdapterID=-100
  };

  public delegate void UsbAdapterDetachedEventHandler();
  public delegate void UsbAdapterReattachedEventHandler();

  public delegate void ProgressCompleteEventHandler();
  public delegate void ProgressErrorEventHandler(string message);
  public delegate void ProgressIndicatorEventHandler(ProgressIndicator e);
  public delegate void ProgressStartEventHandler();
} // endnamespace EVTARIX.SAA
