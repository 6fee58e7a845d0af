/*
 * Names the hex styles accepted by the IBlock and IWord ToString(HexFormat) overloads, numbered 0
 * to 6 and exposed to COM and serialization.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARIX.Misc
{
	[Serializable()]
  [ComVisible(true)]
  [Guid("96221B9D-7B1C-48c1-A323-5F19719F6605")]
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
	public enum HexFormat {

		CoderUpper = 0,
		CompactUpper = 1,
		DashUpper = 2,
		CoderDashUpper = 3,
		ASCIIDump = 4,
		MultiLine = 5,
		a = 6,
	} //endenum HexFormat
  
} //endnamespace EVTARIX.Misc
