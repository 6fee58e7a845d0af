using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
    /// <summary>
    /// SMBus Read Block command result
    /// </summary>
    [ComVisible(true)]
    [Guid("61DDDEF2-024E-4ec8-A6FA-1F4E3124266C")]
    public interface IReadBlockResult {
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
        /// Read bytes
        /// </summary>
        byte[] Bytes { get; }
        /// <summary>
        /// Read block structure
        /// </summary>
        IBlock Block { get; }
        /// <summary>
        /// Returns a string representation
        /// </summary>
        string ToString();
    }
}
