/*
 * Drives adapter firmware work. FindAdapter discovers SMBusAdapter and UsbiaAdapter devices, reads
 * their versions and picks a group. LoadImage reads an image file into memory. UpdateFirmware and
 * BackupFirmware then route to the adapter that group selects. FindAdapter must succeed first,
 * because group starts as None and both operations reject None. LoadImage, UpdateFirmware and
 * BackupFirmware each raise a start event and then either a complete or an error event; adapter
 * progress callbacks are relayed through one shared ProgressIndicator, and USB detach and reattach
 * notifications are forwarded as parameterless events.
 */
using System;
using System.IO;
using System.Threading;
using EVTARIX.SAA;

namespace EVTARIX.SAA
{
    public class FirmwareManager
    {
        /// <summary>
        /// Null until the first LoadImage, and replaced by a fresh object on every call to it.
        /// </summary>
        private FirmwareFile firmwareFile = null;

        // ProgressEvent Definitions
        public event ProgressStartEventHandler OnProgressStart = null;
        /// <summary>
        /// Each of these six raise helpers checks for subscribers before invoking, so raising with
        /// no handlers attached does nothing.
        /// </summary>
        private void ProgressStart()
        {
            if (OnProgressStart != null)
            {
                OnProgressStart();
            }
        }

        public event ProgressIndicatorEventHandler OnProgress = null;
        private void Progress(ProgressIndicator e)
        {
            if (OnProgress != null)
            {
                OnProgress(e);
            }
        }

        public event ProgressCompleteEventHandler OnProgressComplete = null;
        private void ProgressComplete()
        {
            if (OnProgressComplete != null)
            {
                OnProgressComplete();
            }
        }

        public event ProgressErrorEventHandler OnProgressError = null;
        private void ProgressError(string message)
        {
            if (OnProgressError != null)
            {
                OnProgressError(message);
            }
        }

        public event UsbAdapterDetachedEventHandler OnUsbAdpaterDetached = null;
        private void UsbAdpaterDetached()
        {
            if (OnUsbAdpaterDetached != null)
            {
                OnUsbAdpaterDetached();
            }
        }

        public event UsbAdapterReattachedEventHandler OnUsbAdapterReattached = null;
        private void UsbAdapterReattached()
        {
            if (OnUsbAdapterReattached != null)
            {
                OnUsbAdapterReattached();
            }
        }

        // Adapter event handlers
        private void SMBusAdapter_FirmwareVerifyProgress(object sender, SMBusAdapter.FirmwareVerifyProgressEventArgs e)
        {
            // All six adapter progress handlers overwrite this same pi instance and pass it on, so
            // a subscriber that keeps the reference sees its values change on the next callback.
            pi.Message = "Verifying EEPROM, DO NOT UNPLUG USB!!!";
            pi.PercentComplete = e.Percent_Complete;
            Progress(pi);
        }

        private void SMBusAdapter_FirmwareBackupProgress(object sender, SMBusAdapter.FirmwareBackupProgressEventArgs e)
        {
            pi.Message = "Backing Up EEPROM, DO NOT UNPLUG USB!!!";
            pi.PercentComplete = e.Percent_Complete;
            Progress(pi);
        }

        private void SMBusAdapter_FirmwareDownloadProgress(object sender, SMBusAdapter.FirmwareDownloadProgressEventArgs e)
        {
            pi.Message = "Updating EEPROM, DO NOT UNPLUG USB!!!";
            pi.PercentComplete = e.Percent_Complete;
            Progress(pi);
        }

        private void SMBusAdapter_USBReattached(object sender, SMBusAdapter.USBReattachedEventArgs e)
        {
            // Detach and reattach from either adapter type map to the same parameterless events,
            // so subscribers cannot tell which adapter type fired.
            UsbAdapterReattached();
        }

        private void SMBusAdapter_USBDetached(object sender, SMBusAdapter.USBDetachedEventArgs e)
        {
            UsbAdpaterDetached();
        }

        private void UsbiaAdapter_FirmwareDownloadProgress(object sender, UsbiaAdapter.FirmwareDownloadProgressEventArgs e)
        {
            pi.Message = "Updating EEPROM, DO NOT UNPLUG USB!!!";
            pi.PercentComplete = e.Percent_Complete;
            Progress(pi);
        }

        private void UsbiaAdapter_FirmwareVerifyProgress(object sender, UsbiaAdapter.FirmwareVerifyProgressEventArgs e)
        {
            pi.Message = "Verifying EEPROM, DO NOT UNPLUG USB!!!";
            pi.PercentComplete = e.Percent_Complete;
            Progress(pi);
        }

        private void UsbiaAdapter_FirmwareBackupProgress(object sender, UsbiaAdapter.FirmwareBackupProgressEventArgs e)
        {
            pi.Message = "Backing Up EEPROM, DO NOT UNPLUG USB!!!";
            pi.PercentComplete = e.Percent_Complete;
            Progress(pi);
        }

        private void UsbiaAdapter_USBReattached(object sender, UsbiaAdapter.USBReattachedEventArgs e)
        {
            UsbAdapterReattached();
        }

        private void UsbiaAdapter_USBDetached(object sender, UsbiaAdapter.USBDetachedEventArgs e)
        {
            UsbAdpaterDetached();
        }

        // Private variables
        ProgressIndicator pi = new ProgressIndicator();
        /// <summary>
        /// Assigned only by FindAdapter; UpdateFirmware and BackupFirmware dispatch on it.
        /// </summary>
        private AdapterGroup group = AdapterGroup.None;
        public AdapterGroup Group
        {
            get { return group; }
        }

        /// <summary>
        /// ctor.
        /// </summary>
        public FirmwareManager()
        {
            // Subscribe to USB Events
            SMBusAdapter.USBDetached += new EventHandler<SMBusAdapter.USBDetachedEventArgs>(SMBusAdapter_USBDetached);
            // Subscribed through the adapter types rather than a discovered instance, so these
            // handlers are in place before FindAdapter has run.
            SMBusAdapter.USBReattached += new EventHandler<SMBusAdapter.USBReattachedEventArgs>(SMBusAdapter_USBReattached);
            UsbiaAdapter.USBDetached += new EventHandler<UsbiaAdapter.USBDetachedEventArgs>(UsbiaAdapter_USBDetached);
            UsbiaAdapter.USBReattached += new EventHandler<UsbiaAdapter.USBReattachedEventArgs>(UsbiaAdapter_USBReattached);
        }

        /// <summary>
        /// This function finds a USBIA adapter and returns its firmware version. Can be called 
        /// publically.
        /// </summary>
        /// <returns></returns>
        public Version FindAdapter()
        {
            // Discover Adapters
            SMBusAdapter.Discover();
            // Both adapter lists are refreshed before the count check below.
            UsbiaAdapter.Discover();

            // There needs to be adapters
            if (SMBusAdapter.Adapters.Count == 0 || UsbiaAdapter.Adapters.Count == 0)
            {
                // Both adapter types must be present; if either list is empty the group becomes
                // None and null is returned.
                group = AdapterGroup.None;
                return null;
            }

            // Attach to the Progress events of each adapter
            SMBusAdapter.Adapter.FirmwareDownloadProgress += new EventHandler<SMBusAdapter.FirmwareDownloadProgressEventArgs>(SMBusAdapter_FirmwareDownloadProgress);
            // Progress handlers go onto whichever instances SMBusAdapter.Adapter and
            // UsbiaAdapter.Adapter hold at this moment.
            SMBusAdapter.Adapter.FirmwareBackupProgress += new EventHandler<SMBusAdapter.FirmwareBackupProgressEventArgs>(SMBusAdapter_FirmwareBackupProgress);
            SMBusAdapter.Adapter.FirmwareVerifyProgress += new EventHandler<SMBusAdapter.FirmwareVerifyProgressEventArgs>(SMBusAdapter_FirmwareVerifyProgress);

            UsbiaAdapter.Adapter.FirmwareDownloadProgress += new EventHandler<UsbiaAdapter.FirmwareDownloadProgressEventArgs>(UsbiaAdapter_FirmwareDownloadProgress);
            UsbiaAdapter.Adapter.FirmwareBackupProgress += new EventHandler<UsbiaAdapter.FirmwareBackupProgressEventArgs>(UsbiaAdapter_FirmwareBackupProgress);
            UsbiaAdapter.Adapter.FirmwareVerifyProgress += new EventHandler<UsbiaAdapter.FirmwareVerifyProgressEventArgs>(UsbiaAdapter_FirmwareVerifyProgress);

            // Both versions are read before either is checked; a null from either one resets the
            // group to None.
            Version sv = SMBusAdapter.Adapter.getVersion();
            Version uv = UsbiaAdapter.Adapter.getVersion();

            // Try to get the firmware revision from the adapters
            if (sv == null || uv == null)
            {
                group = AdapterGroup.None;
                return null;
            }

            // The two major numbers are combined with bitwise OR: majors 1 and 0 give 1
            // (DigitalPower, returning the SMBus version), 0 and 2 give 2 (BMS, returning the
            // USBIA version), while 1 and 2 give 3, which falls to Unknown and returns null.
            int ver = sv.Major | uv.Major;
            switch (ver)
            {
                case 0x01:
                    group = AdapterGroup.DigitalPower;
                    return sv;
                case 0x02:
                    group = AdapterGroup.BMS;
                    return uv;
                default:
                    group = AdapterGroup.Unknown;
                    return null;
            }
        }

        /// <summary>
        /// This function reads in an external hex image into the FirmwareFile object. Can be called publically.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public bool LoadImage(string filepath)
        {
            // Replaced before the read, so after a failed load firmwareFile is non-null but
            // IsLoaded is false, which UpdateFirmware refuses.
            firmwareFile = new FirmwareFile();
            firmwareFile.FilePath = filepath;
            string errorMessage = string.Empty;

            // Start is raised before the file is opened, so every path below ends in either
            // ProgressError or ProgressComplete.
            ProgressStart();

            try
            {
                using FileStream fileStream = new FileStream(firmwareFile.FilePath, FileMode.Open);
                BinaryReader binaryReader = new BinaryReader(fileStream);

                // If the file is larger than 8KiB, then this isn't the right file type.
                if (fileStream.Length > 8192)
                {
                    // Files over 8192 bytes are rejected before any data is read; a file of
                    // exactly 8192 bytes is accepted.
                    errorMessage = "Firmware hex file is too large.";
                    binaryReader.Close();
                    fileStream.Close();
                    ProgressError(errorMessage);
                    return false;
                }
                // The buffer is sized from the stream length and filled one byte at a time until
                // the position reaches the end; an empty file yields a zero-length array and still
                // counts as loaded.
                firmwareFile.Data = new byte[fileStream.Length];
                int i = 0;
                while (binaryReader.BaseStream.Position != binaryReader.BaseStream.Length)
                {
                    firmwareFile.Data[i] = binaryReader.ReadByte();
                    ++i;
                }
                // FileLength and IsLoaded are set only after the whole read completes, so an
                // exception part way through leaves IsLoaded false.
                firmwareFile.FileLength = (int)fileStream.Length;
                firmwareFile.IsLoaded = true;
                binaryReader.Close();
                fileStream.Close();
            }
            catch (Exception e)
            {
                // Any failure while opening or reading, such as a missing file, becomes an error
                // event and a false return instead of an exception to the caller.
                errorMessage = string.Format("An error has occurred while reading the USB-TO-GPIO firmware image.\nError: {0}", e.Message);
                ProgressError(errorMessage);
                return false;
            }

            ProgressComplete();
            return true;
        }

        /// <summary>
        /// This function writes the currently loaded (i.e. required) firmware image to the adapter.
        /// Must be run off a worked thread. Can be called publically.
        /// </summary>
        /// <returns></returns>
        public bool UpdateFirmware()
        {
            // Start is raised before validation, so even a missing image is reported through
            // ProgressError.
            ProgressStart();

            try
            {
                // First check if an image is loaded.
                if (null == firmwareFile || !firmwareFile.IsLoaded)
                {
                    // Validation failures are thrown only so the shared catch below turns their
                    // messages into the error event and a false return.
                    throw new Exception("No image loaded!");
                }

                // Dispatch uses the group FindAdapter last set; None means FindAdapter has not yet
                // found both adapters with readable versions.
                switch (group)
                {
                    case AdapterGroup.None:
                        throw new Exception("No adapter found!");
                    case AdapterGroup.Unknown:
                        throw new Exception("Unsupported firmware!");
                    case AdapterGroup.DigitalPower:
                        // Download and then verify against the same in-memory bytes; an exception
                        // from the download skips verification and is reported as an error.
                        SMBusAdapter.Adapter.Download_Firmware(firmwareFile.Data);
                        SMBusAdapter.Adapter.Verify_Firmware_On_SAA(firmwareFile.Data);
                        break;
                    case AdapterGroup.BMS:
                        UsbiaAdapter.Adapter.Download_Firmware(firmwareFile.Data);
                        UsbiaAdapter.Adapter.Verify_Firmware_On_SAA(firmwareFile.Data);
                        break;
                    default:
                        // Reached only for a group value outside the four named members.
                        throw new Exception("Unknown Error");
                }
            }
            catch (Exception e)
            {
                ProgressError(e.Message);
                return false;
            }

            ProgressComplete();
            return true;
        }

        /// <summary>
        /// This function reads the adapter's currently running firmware and writes it to a hex file.
        /// This must happen from a worker thread. Can be called publically.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public bool BackupFirmware(string filepath)
        {
            ProgressStart();
            try
            {
                // Same group dispatch as UpdateFirmware, but no loaded image is needed; filepath
                // is handed straight to the chosen adapter's Backup_Firmware.
                switch (group)
                {
                    case AdapterGroup.None:
                        throw new Exception("No adapter found!");
                    case AdapterGroup.Unknown:
                        throw new Exception("Unsupported firmware!");
                    case AdapterGroup.DigitalPower:
                        SMBusAdapter.Adapter.Backup_Firmware(filepath);
                        break;
                    case AdapterGroup.BMS:
                        UsbiaAdapter.Adapter.Backup_Firmware(filepath);
                        break;
                    default:
                        throw new Exception("Unknown Error");
                }
            }
            catch (Exception e)
            {
                ProgressError(e.Message);
                return false;
            }

            ProgressComplete();
            return true;
        }

        /// <summary>
        /// This function reads back the serial number of the adapter. Can be called publically.
        /// </summary>
        /// <returns></returns>
        public ushort GetAdapterID()
        {
            // or 0xffff if the resulting bytes can not be converted.
            ushort serialNumber = 0xffff;

            // The starting value is passed by reference so GetSerialNumber can overwrite it. This
            // always targets UsbiaAdapter whatever the group, raises no progress events and has no
            // catch, so exceptions reach the caller.
            UsbiaAdapter.Adapter.GetSerialNumber(ref serialNumber);

            return serialNumber;
        }

        /// <summary>
        /// This function sets the adapter serial number to the specific value, waits briefly
        /// and returns the serial number read back from the adapter. Can be called publically.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ushort SetAdapterID(ushort id)
        {
            UsbiaAdapter.Adapter.SetSerialNumber(id);

            // Blocks the calling thread for 100 ms between the write and the read-back; the
            // returned value is what GetAdapterID reads, which is not necessarily id.
            Thread.Sleep(100);

            return GetAdapterID();
        }

        /// <summary>
        /// This function disconnects from the Adapter so we can reconnect later.
        /// </summary>
        public void Disconnect()
        {
            // Releases both adapter types; FindAdapter has to run again to rediscover them and
            // attach progress handlers.
            SMBusAdapter.Undiscover();
            UsbiaAdapter.Undiscover();
        }

        public enum AdapterGroup
        {
            /// <summary>
            /// None means adapters or versions were missing; Unknown means versions were read but
            /// the OR of the major numbers was neither 1 nor 2.
            /// </summary>
            None,
            Unknown,
            DigitalPower,
            BMS,
        }
    }
}
