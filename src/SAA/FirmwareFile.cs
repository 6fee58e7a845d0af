/*
 * Holds a firmware image's path, length, bytes and loaded flag, and Reset returns every field to
 * its empty value.
 */
using System;

namespace EVTARIX.SAA
{
	public class FirmwareFile
	{
		public string FilePath;
		public int FileLength;
		public byte[] Data;
		public bool IsLoaded;
		
		/// <summary>
		/// Reset the FirmwareFile's values
		/// </summary>
		public void Reset()
		{
			this.FilePath = String.Empty;
			this.FileLength = 0;
			this.Data = null;
			this.IsLoaded = false;
		}
	}
}
