using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
    /// <summary>
    /// Base result class for all COM methods
    /// </summary>
    [ComVisible(true)]
    [Guid("44fbed9b-5307-4254-b28b-a9e37b89858a")]
    public interface ILogicLevelResult {
        /// <summary>
        /// Status of the result
        /// </summary>
        SAAStatus SAA_Status { get; set; }
        /// <summary>
        /// Human-readable status of the result
        /// </summary>
        string SAA_Status_String { get; }
        /// <summary>
        /// True if the method call was successful
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Success")]
        bool Success { get; set; }
        /// <summary>
        /// Get the logic level of the signal
        /// </summary>
        LogicLevel Level { get; }
    }
}
