// Stand-in for the USB HID driver and the USB-to-SMBus/I2C adapters plugged into it; no adapter
// exists on these machines. Each simulated adapter answers the 64-byte reports that SMBusAdapter
// (firmware 1.x) and UsbiaAdapter (firmware 2.x) build, computing every answer from what it is
// sent: a bus with a target at each 7-bit address from 0x08 to 0x77 that keeps, per command code,
// the bytes last written to it, an 8 KiB EEPROM that starts erased, and the adapter's line and bus
// settings. The adapters plugged in at start come from the setting SAA_ADAPTERS, a comma-separated
// list of firmware versions (default 1.0.12); Plug and Unplug play the cable.
using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARIX.UsbHid
{
    public class UsbHid
    {
        #region events

        public delegate void DeviceAttachedEventHandler(DeviceAttachedEventArgs e);
        public delegate void DeviceDetachedEventHandler(DeviceDetachedEventArgs e);

        public static event DeviceAttachedEventHandler DeviceAttached;
        public static event DeviceDetachedEventHandler DeviceDetached;

        public abstract class DeviceEventArgs : EventArgs
        {
            public string Pathname;

            public bool Pathname_Matches(string pathname)
            {
                return string.Equals(Pathname, pathname, StringComparison.OrdinalIgnoreCase);
            }
        }

        public class DeviceAttachedEventArgs : DeviceEventArgs { }
        public class DeviceDetachedEventArgs : DeviceEventArgs { }

        #endregion events

        #region the cable

        private static List<Adapter> All_Adapters = new List<Adapter>();

        static UsbHid()
        {
            string setting = Environment.GetEnvironmentVariable("SAA_ADAPTERS");
            if (string.IsNullOrEmpty(setting)) setting = "1.0.12";
            foreach (string version in setting.Split(','))
                All_Adapters.Add(new Adapter("/dev/hidraw" + All_Adapters.Count, new Version(version.Trim())));
        }

        /// <summary>
        /// Handles to the attached adapters in the order they were first plugged in; "" gives every
        /// attached adapter, a pathname the one with that pathname.
        /// </summary>
        public static ArrayList FindHids(string pathname)
        {
            ArrayList hids = new ArrayList();
            lock (All_Adapters)
            {
                foreach (Adapter adapter in All_Adapters)
                    if (adapter.Plugged && (pathname == "" || string.Equals(adapter.Pathname, pathname, StringComparison.OrdinalIgnoreCase)))
                        hids.Add(new UsbHid(adapter));
            }
            return hids;
        }

        /// <summary>
        /// Plugs in (again) the adapter with this pathname, running the given firmware; it powers
        /// up with its EEPROM and the targets on its bus as they were.
        /// </summary>
        public static void Plug(string pathname, Version firmware)
        {
            lock (All_Adapters)
            {
                Adapter adapter = All_Adapters.Find(a => string.Equals(a.Pathname, pathname, StringComparison.OrdinalIgnoreCase));
                if (adapter == null) All_Adapters.Add(adapter = new Adapter(pathname, firmware));
                lock (adapter)
                {
                    adapter.Firmware = firmware;
                    adapter.Power_Up();
                    adapter.Plugged = true;
                    adapter.Plug_Count++;
                }
            }
            if (DeviceAttached != null) DeviceAttached(new DeviceAttachedEventArgs { Pathname = pathname });
        }

        public static void Unplug(string pathname)
        {
            lock (All_Adapters)
            {
                foreach (Adapter adapter in All_Adapters)
                    if (string.Equals(adapter.Pathname, pathname, StringComparison.OrdinalIgnoreCase))
                        lock (adapter) adapter.Plugged = false;
            }
            if (DeviceDetached != null) DeviceDetached(new DeviceDetachedEventArgs { Pathname = pathname });
        }

        #endregion the cable

        #region handle

        private Adapter My_Adapter;
        private int Opened_At_Plug_Count;
        private bool Disposed = false;

        private UsbHid(Adapter adapter)
        {
            My_Adapter = adapter;
            Opened_At_Plug_Count = adapter.Plug_Count;
        }

        public string MyDevicePathName
        {
            get { return My_Adapter.Pathname; }
        }

        /// <summary>
        /// True once the adapter has been unplugged; a handle opened before that stays detached
        /// after the adapter is plugged in again.
        /// </summary>
        public bool MyDeviceHasBeenDetached
        {
            get { return !My_Adapter.Plugged || My_Adapter.Plug_Count != Opened_At_Plug_Count; }
        }

        public void Dispose()
        {
            Disposed = true;
        }

        /// <summary>
        /// Sends report[0..length-1] (byte 0 is the request id) and puts the adapter's 64-byte
        /// answer in a new array at input[1..64], with report id 0 at input[0].
        /// </summary>
        public bool ExchangeInputAndOutputReports(byte[] report, int length, ref byte[] input)
        {
            lock (My_Adapter)
            {
                if (Disposed || MyDeviceHasBeenDetached) return false;

                byte[] request = new byte[64];
                Array.Copy(report, request, Math.Min(Math.Min(length, report.Length), 64));

                byte[] answer = My_Adapter.Firmware.Major == 1 ? My_Adapter.Answer_1x(request) : My_Adapter.Answer_2x(request);
                input = new byte[65];
                Array.Copy(answer, 0, input, 1, 64);
                return true;
            }
        }

        #endregion handle

        #region simulated adapter

        private class Target
        {
            /// <summary>
            /// Bytes last written per command code; -1 holds the byte of send/receive byte.
            /// </summary>
            public Dictionary<int, byte[]> Registers = new Dictionary<int, byte[]>();
            /// <summary>
            /// Command code last addressed, read by I2C reads that name none.
            /// </summary>
            public int Pointer = 0;
        }

        private class Transfer
        {
            public int Address;
            public int Code;
            public byte[] Data;
            public int Offset;
        }

        private class Adapter
        {
            public string Pathname;
            public Version Firmware;
            public bool Plugged = true;
            public int Plug_Count = 0;

            public byte[] Eeprom = new byte[8192];
            private Dictionary<int, Target> Bus = new Dictionary<int, Target>();

            // adapter settings and lines, as set since power-up
            private byte Control;
            private bool Write_Protect_High;
            private bool Reset_High;
            private byte Gpio;
            private bool Pec;
            private byte Speed;
            private byte Mode;
            private byte[] Pull_Ups;

            // 2.x block transfers longer than one report
            private Transfer Pending_Write;
            private Transfer Pending_Read;

            public Adapter(string pathname, Version firmware)
            {
                Pathname = pathname;
                Firmware = firmware;
                for (int i = 0; i < Eeprom.Length; i++) Eeprom[i] = 0xFF;
                Power_Up();
            }

            public void Power_Up()
            {
                Control = 0x1F;
                Write_Protect_High = true;
                Reset_High = true;
                Gpio = 0;
                Pec = false;
                Speed = 0;
                Mode = 0;
                Pull_Ups = new byte[3];
                Pending_Write = Pending_Read = null;
            }

            #region bus

            /// <summary>
            /// The target at a 7-bit address, or null for the reserved addresses, which NACK.
            /// </summary>
            private Target Target_At(int address)
            {
                if (address < 0x08 || address > 0x77) return null;
                if (!Bus.ContainsKey(address)) Bus[address] = new Target();
                return Bus[address];
            }

            private bool Store(int address, int code, byte[] data)
            {
                Target target = Target_At(address);
                if (target == null) return false;
                target.Registers[code] = data;
                if (code >= 0) target.Pointer = code;
                return true;
            }

            /// <summary>
            /// Bytes last written to the command code (none if never written); null on a NACK.
            /// </summary>
            private byte[] Load(int address, int code)
            {
                Target target = Target_At(address);
                if (target == null) return null;
                if (code >= 0) target.Pointer = code;
                byte[] data = null;
                return target.Registers.TryGetValue(code, out data) ? data : new byte[0];
            }

            private byte[] Load_At_Pointer(int address)
            {
                Target target = Target_At(address);
                return target == null ? null : Load(address, target.Pointer);
            }

            private static byte[] Slice(byte[] bytes, int start, int count)
            {
                count = Math.Max(0, Math.Min(count, bytes.Length - start));
                byte[] slice = new byte[count];
                Array.Copy(bytes, start, slice, 0, count);
                return slice;
            }

            /// <summary>
            /// Copies up to count bytes of data from data_start into the answer at answer_start.
            /// </summary>
            private static void Put(byte[] answer, int answer_start, byte[] data, int data_start, int count)
            {
                count = Math.Min(Math.Min(count, data.Length - data_start), answer.Length - answer_start);
                if (count > 0) Array.Copy(data, data_start, answer, answer_start, count);
            }

            #endregion bus

            private void Put_Version(byte[] answer)
            {
                answer[1] = (byte)Firmware.Major;
                answer[2] = (byte)Firmware.Minor;
                answer[3] = (byte)Math.Max(0, Firmware.Build);
            }

            /// <summary>
            /// Firmware 1.x: addresses go shifted left with the R/W bit.
            /// </summary>
            public byte[] Answer_1x(byte[] r)
            {
                return Answer(r[0], r[1] >> 1, r);
            }

            /// <summary>
            /// Answers a 1.x request, or a 2.x one laid out alike, with the request id | 0x80, a
            /// status byte (0 ACK, 1 NACK) and the data.
            /// </summary>
            private byte[] Answer(byte id, int address, byte[] r)
            {
                byte[] a = new byte[64];
                a[0] = (byte)(r[0] | 0x80);
                bool ack = true;
                byte[] data = null;

                switch (id)
                {
                    case 0: // version
                        Put_Version(a);
                        break;
                    case 1: // send byte
                        ack = Store(address, -1, new byte[] { r[2] });
                        break;
                    case 2: // receive byte
                    case 5: // read byte
                    case 6: // read word
                        data = Load(address, id == 2 ? -1 : r[2]);
                        ack = data != null;
                        if (ack) Put(a, 2, data, 0, id == 6 ? 2 : 1);
                        break;
                    case 3: // write byte
                        ack = Store(address, r[2], new byte[] { r[3] });
                        break;
                    case 4: // write word, low byte first
                    case 7: // process call
                        ack = Store(address, r[2], new byte[] { r[3], r[4] });
                        if (ack && id == 7) Put(a, 2, r, 3, 2);
                        break;
                    case 8: // block write
                    case 20: // I2C write
                        ack = Store(address, r[2], Slice(r, 4, r[3]));
                        break;
                    case 9: // block read
                    case 10: // block write, block read process call
                        if (id == 10) ack = Store(address, r[2], Slice(r, 5, r[3]));
                        data = Load(address, r[2]);
                        ack &= data != null;
                        if (ack)
                        {
                            a[2] = (byte)data.Length;
                            Put(a, 3, data, 0, data.Length);
                        }
                        break;
                    case 11: // group command: packets of address, command, count, data; address 0 ends
                        for (int i = 1; i + 2 < 64 && r[i] != 0; i += 3 + r[i + 2])
                            ack &= Store(r[i] >> 1, r[i + 1], Slice(r, i + 3, r[i + 2]));
                        break;
                    case 12: // set control lines
                        Control = (byte)(r[1] & 0x1F);
                        break;
                    case 13:
                        Reset_High = r[1] != 0;
                        break;
                    case 14:
                        Write_Protect_High = r[1] != 0;
                        break;
                    case 15: // poll signal lines: CONTROL1-5, SMBALERT#, an undriven (pulled-up) bit, write protect
                        a[1] = (byte)(Control | 0x20 | 0x40 | (Write_Protect_High ? 0x80 : 0));
                        a[3] = (byte)(Reset_High ? 0 : 0x40);
                        break;
                    case 17:
                        Pec = r[1] != 0;
                        break;
                    case 18: // 96-byte block write: chunk r[3] carries 50 bytes at (chunk - 1) * 48
                        ack = r[3] >= 1 && r[3] <= 4 && (data = Load(address, r[2])) != null;
                        if (ack)
                        {
                            byte[] block = new byte[(r[3] - 1) * 48 + 50];
                            Array.Copy(data, block, Math.Min(data.Length, (r[3] - 1) * 48));
                            Array.Copy(r, 4, block, (r[3] - 1) * 48, 50);
                            ack = Store(address, r[2], block);
                        }
                        break;
                    case 19: // 96-byte block read: chunk r[4] of 48 bytes, echoed
                        data = Load(address, r[2]);
                        ack = data != null && r[4] >= 1 && r[4] <= 2;
                        if (ack)
                        {
                            a[2] = r[4];
                            Put(a, 3, data, (r[4] - 1) * 48, 48);
                        }
                        break;
                    case 21: // I2C read
                        data = Load(address, r[2]);
                        ack = data != null;
                        if (ack) Put(a, 2, data, 0, r[4]);
                        break;
                    case 22: // GPIO: pins outside readMask are driven with writeData
                        Gpio = (byte)((Gpio & r[1]) | (r[2] & ~r[1]));
                        a[2] = (byte)(Gpio & r[1]);
                        break;
                    case 23:
                        Mode = r[1];
                        break;
                    case 24: // EEPROM write: address high byte first, count, data
                    case 25: // EEPROM read
                        int eeprom_address = (r[1] << 8) | r[2];
                        ack = r[3] <= 60 && eeprom_address + r[3] <= Eeprom.Length;
                        if (ack && id == 24) Array.Copy(r, 4, Eeprom, eeprom_address, r[3]);
                        if (ack && id == 25) Put(a, 2, Eeprom, eeprom_address, r[3]);
                        break;
                    case 26:
                        Pull_Ups = Slice(r, 1, 3);
                        break;
                    case 27:
                        Speed = r[1];
                        break;
                    case 28: // generic I2C write: address byte, command, data
                        ack = r[1] >= 2 && Store(r[2] >> 1, r[3], Slice(r, 4, r[1] - 2));
                        break;
                    case 29: // generic I2C read: optional write of address byte and command, then read from the address byte at 62
                        if (r[1] >= 2) ack = Load(r[2] >> 1, r[3]) != null;
                        data = Load_At_Pointer(r[62] >> 1);
                        ack &= data != null;
                        if (ack) Put(a, 2, data, 0, r[63]);
                        break;
                    case 127: // test program passes
                        break;
                    default:
                        ack = false;
                        break;
                }

                if (!ack) a[1] = 1;
                return a;
            }

            /// <summary>
            /// 2.x request ids laid out as the 1.x request given.
            /// </summary>
            private static Dictionary<byte, byte> Same_As_1x = new Dictionary<byte, byte>
            {
                { 0x01, 0 }, { 0x02, 27 }, { 0x03, 26 }, { 0x04, 24 }, { 0x05, 25 }, { 0x06, 17 }, { 0x07, 127 },
                { 0x22, 1 }, { 0x23, 3 }, { 0x24, 4 }, { 0x26, 2 }, { 0x27, 5 }, { 0x28, 6 }
            };

            /// <summary>
            /// Firmware 2.x: 7-bit addresses; block transfers over 60 bytes take several reports.
            /// </summary>
            public byte[] Answer_2x(byte[] r)
            {
                int address = r[1];
                if (r[0] != 0x25) Pending_Write = null;
                if (r[0] != 0x29) Pending_Read = null;

                byte id;
                if (Same_As_1x.TryGetValue(r[0], out id)) return Answer(id, address, r);

                byte[] a = new byte[64];
                a[0] = (byte)(r[0] | 0x80);
                bool ack = true;
                byte[] data;

                switch (r[0])
                {
                    case 0x00: // capabilities: none reported
                        break;
                    case 0x20: // I2C write: command, then data
                        ack = r[2] > 1 ? Store(address, r[3], Slice(r, 4, r[2] - 1)) : Load(address, r[3]) != null;
                        break;
                    case 0x21: // I2C read: optional command written, then r[3] bytes read
                        if (r[2] >= 1) ack = Load(address, r[4]) != null;
                        data = Load_At_Pointer(address);
                        ack &= data != null;
                        if (ack) Put(a, 2, data, 0, r[3]);
                        break;
                    case 0x25: // block write: r[3] counts the bytes still to come, at most 60 a report
                        ack = Target_At(address) != null;
                        if (ack)
                        {
                            Transfer write = Pending_Write;
                            if (write == null || write.Address != address || write.Code != r[2] || write.Data.Length - write.Offset != r[3])
                                write = new Transfer { Address = address, Code = r[2], Data = new byte[r[3]] };
                            int count = Math.Min(60, (int)r[3]);
                            Array.Copy(r, 4, write.Data, write.Offset, count);
                            write.Offset += count;
                            Pending_Write = write.Offset < write.Data.Length ? write : null;
                            if (Pending_Write == null) Store(address, r[2], write.Data);
                        }
                        break;
                    case 0x29: // block read: the first report gives the length, each up to 60 bytes
                        Transfer read = Pending_Read;
                        if (read == null || read.Address != address || read.Code != r[2])
                        {
                            data = Load(address, r[2]);
                            ack = data != null;
                            if (!ack) break;
                            read = new Transfer { Address = address, Code = r[2], Data = data };
                            a[2] = (byte)data.Length;
                        }
                        else a[2] = (byte)Math.Min(60, read.Data.Length - read.Offset);
                        Put(a, 3, read.Data, read.Offset, 60);
                        read.Offset += 60;
                        Pending_Read = read.Offset < read.Data.Length ? read : null;
                        break;
                    case 0x2A: // GPIO write: the mask selects the bits to change
                        Gpio = (byte)((Gpio & ~r[1]) | (r[2] & r[1]));
                        break;
                    case 0x2B:
                        a[2] = (byte)(Gpio & r[1]);
                        break;
                    default:
                        ack = false;
                        break;
                }

                if (!ack) a[1] = 1;
                return a;
            }
        }

        #endregion simulated adapter
    }
}
