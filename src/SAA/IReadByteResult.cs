using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
    /// <summary>
    /// SMBus Read Byte command result
    /// </summary>
    [ComVisible(true)]
    [Guid("5F8C4EB9-EABF-4126-AFD3-F169BB255F9E")]
    public interface IReadByteResult {
        /// <summary>
        /// Read byte
        /// </summary>
        byte Byte { get; }
        /// <summary>
        /// Status of the result
        /// </summary>
        SAAStatus SAA_Status { get; }
        /// <summary>
        /// Human-readable status of the result
        /// </summary>
        string SAA_Status_String { get; }
        /// <summary>
        /// True if the method call was successful
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Success")]
        bool Success { get; }
        /// <summary>
        /// Returns a string representation
        /// </summary>
        string ToString();
    }
}
