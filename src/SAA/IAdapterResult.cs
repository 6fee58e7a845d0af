using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
    /// <summary>
    /// Base result class for all COM methods
    /// </summary>
    [ComVisible(true)]
    [Guid("639452d2-3df2-4569-bfe1-1e5b7a56905e")]
    public interface IAdapterResult {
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
    }
}
