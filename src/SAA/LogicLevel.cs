/*
 * Two-valued signal level: Low is 0 and High is 1, exposed to COM.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
	[Serializable()]
    [ComVisible(true)]
    [Guid("7E2B1D69-494E-4e76-8E9F-A63611954C7C")]
	public enum LogicLevel{
		Low=0,
		High=1
	} //endenum LogicLevel
}
