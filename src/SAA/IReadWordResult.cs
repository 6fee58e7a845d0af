using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
    /// <summary>
    /// SMBus Read Word command result
    /// </summary>
    [ComVisible(true)]
    [Guid("0F4AED4F-73B4-4f5a-AF3E-A873052A1E6F")]
    public interface IReadWordResult {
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
        /// Get bytes
        /// </summary>
        byte[] Bytes { get; }
        /// <summary>
        /// Get word structure
        /// </summary>
        IWord Word { get; }
        /// <summary>
        /// Returns a string representation
        /// </summary>
        string ToString();
    }
}
