/*
 * Wraps a native DLP controller library behind one managed handle class, turning each native
 * call's ERROR_CODE into an InvalidDlpException through CheckErrorCode. Static finders and the
 * public constructor produce instances that each own one native device pointer, which every
 * instance call passes back to DLPApi and which Dispose releases. Connect must succeed before the
 * geometry properties are filled, because InitializeData runs only from there, and SetDisplayRows
 * and GenerateScanDataFromBitmap read those properties. Most device commands take lock(this) and
 * go through TrySendCommand, which repeats a command until its result counts as success. Static
 * helpers cover GLE compression, decompression and license handling, and need no device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace dralato.dlp.driver.interop
{
    /// <summary>
    /// Each instance owns one native device pointer. Dispose releases it, and the finalizer does
    /// the same if Dispose was never called.
    /// </summary>
    public sealed class DLPDriver : IDisposable
    {
        /// <summary>
        /// MAC of the host network interface the device is reached through. It comes from the
        /// NetworkInterface, or from the device itself in FindAllDevices.
        /// </summary>
        private byte[] _networkMac;
        /// <summary>
        /// Six-byte device MAC, filled by DLPApi.GetMac in the finders or supplied by the caller of
        /// the public constructor.
        /// </summary>
        private byte[] _dlpMac;
        /// <summary>
        /// Native device handle. Every instance call passes it to DLPApi; Dispose releases it and
        /// sets it back to IntPtr.Zero.
        /// </summary>
        private IntPtr _dlpPtr;
        /// <summary>
        /// Guards Dispose so Release runs at most once, even when both Dispose and the finalizer
        /// reach it.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Maps a native result to an exception. OK and any code not listed return silently, and
        /// each of the four listed failures throws InvalidDlpException with its own message.
        /// </summary>
        private static void CheckErrorCode(ERROR_CODE code)
        {
            switch (code)
            {
                case ERROR_CODE.OK:
                    break;
                case ERROR_CODE.CANNOT_FIND_DLP:
                    throw new InvalidDlpException("DLP实例为空");
                case ERROR_CODE.ERROR_COMMAND:
                    throw new InvalidDlpException("命令无效或不支持的命令");
                case ERROR_CODE.INVALID_LICENSE:
                    throw new InvalidDlpException("DLP授权无效");
                case ERROR_CODE.UNKNOWN_ERROR:
                    throw new InvalidDlpException("未知错误");
                default:
                    break;
            }
        }

        /// <summary>
        /// Exposes the raw native handle. It becomes IntPtr.Zero after Dispose.
        /// </summary>
        public IntPtr Pointer => _dlpPtr;

        /// <summary>
        /// Asks the native layer for one device behind the given interface, using a device name
        /// built from the interface Id. Returns null when no handle comes back, so "not found" is a
        /// null result rather than an exception.
        /// </summary>
        public static DLPDriver FindDlp(NetworkInterface netInterface)
        {
            var deviceName = @"\Device\NPF_" + netInterface.Id;
            var networkMac = netInterface.GetPhysicalAddress().GetAddressBytes();
            Console.WriteLine(deviceName);
            var ec = DLPApi.FindDlp(deviceName, networkMac, out var dlpPtr);
            // CANNOT_FIND_DLP is let through so a missing device reaches the null return below.
            // Every other non-OK code throws.
            if (ec != ERROR_CODE.CANNOT_FIND_DLP) CheckErrorCode(ec);
            if (dlpPtr != IntPtr.Zero)
            {
                var instance = new DLPDriver { _dlpPtr = dlpPtr, _networkMac = networkMac };

                var ptrDlpMac = IntPtr.Zero;
                var macBytes = new byte[6];
                // The array is pinned so the address handed to GetMac stays valid while native
                // code writes six bytes into it. The handle is freed in finally, even if
                // CheckErrorCode throws.
                var macHandler = GCHandle.Alloc(macBytes, GCHandleType.Pinned);
                try
                {
                    ptrDlpMac = Marshal.UnsafeAddrOfPinnedArrayElement(macBytes, 0);
                    CheckErrorCode(DLPApi.GetMac(dlpPtr, ptrDlpMac));
                }
                finally
                {
                    if (macHandler.IsAllocated)
                        macHandler.Free();
                }
                instance._dlpMac = macBytes;
                return instance;
            }
            // Reached when the native call reports no device, leaving dlpPtr at zero.
            return null;
        }
        /// <summary>
        /// Like FindDlp, but collects every device the native layer reports on this interface. Each
        /// device's MAC is read separately, and the list is empty when none are found.
        /// </summary>
        public static List<DLPDriver> FindDlpEx(NetworkInterface netInterface)
        {
            var dlpPtrPtr = IntPtr.Zero;
            try
            {
                // size is the width of one native pointer, for example 8 in a 64-bit process. The
                // buffer holds 256 slots, so it is 2048 bytes there.
                var size = Marshal.SizeOf(dlpPtrPtr);
                dlpPtrPtr = Marshal.AllocHGlobal(size * 256);

                var deviceName = @"\Device\NPF_" + netInterface.Id;
                var networkMac = netInterface.GetPhysicalAddress().GetAddressBytes();
                Console.WriteLine(deviceName);
                Console.WriteLine(BitConverter.ToString(networkMac));
                // The native call writes dlpCount device handles into consecutive pointer slots of
                // the buffer.
                var ec = DLPApi.FindDlpEx(deviceName, networkMac, dlpPtrPtr, out var dlpCount);
                if (ec != ERROR_CODE.CANNOT_FIND_DLP) CheckErrorCode(ec);
                var results = new List<DLPDriver>();
                if (dlpCount > 0)
                {
                    for (var i = 0; i < dlpCount; i++)
                    {
                        // Reads slot i. For example, i = 2 in a 64-bit process reads the pointer
                        // at byte offset 16.
                        var dlpPtr = Marshal.PtrToStructure<IntPtr>(dlpPtrPtr + i * size);
                        var instance = new DLPDriver { _dlpPtr = dlpPtr, _networkMac = networkMac };

                        var ptrDlpMac = IntPtr.Zero;
                        var macBytes = new byte[6];
                        var macHandler = GCHandle.Alloc(macBytes, GCHandleType.Pinned);
                        try
                        {
                            ptrDlpMac = Marshal.UnsafeAddrOfPinnedArrayElement(macBytes, 0);
                            CheckErrorCode(DLPApi.GetMac(instance.Pointer, ptrDlpMac));
                        }
                        finally
                        {
                            if (macHandler.IsAllocated)
                                macHandler.Free();
                        }
                        instance._dlpMac = macBytes;
                        results.Add(instance);
                    }
                }
                return results;
            }
            finally
            {
                // Only the slot array is freed here. The device handles it held now belong to the
                // returned DLPDriver instances.
                if (dlpPtrPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(dlpPtrPtr);
            }
        }


        /// <summary>
        /// Enumerates devices on all interfaces. Because no NetworkInterface is given, each device
        /// is asked for both its own MAC and the MAC of the interface it was found on.
        /// </summary>
        public static List<DLPDriver> FindAllDevices()
        {
            var dlpPtrPtr = IntPtr.Zero;
            try
            {
                var size = Marshal.SizeOf(dlpPtrPtr);
                dlpPtrPtr = Marshal.AllocHGlobal(size * 256);

                var ec = DLPApi.FindAllDevices(dlpPtrPtr, out var dlpCount);
                if (ec != ERROR_CODE.CANNOT_FIND_DLP) CheckErrorCode(ec);
                var results = new List<DLPDriver>();
                if (dlpCount > 0)
                {
                    for (var i = 0; i < dlpCount; i++)
                    {
                        var dlpPtr = Marshal.PtrToStructure<IntPtr>(dlpPtrPtr + i * size);
                        // _networkMac is left unset until GetNetworkInterfaceMac has filled
                        // networkMacBytes.
                        var instance = new DLPDriver { _dlpPtr = dlpPtr };

                        var ptrDlpMac = IntPtr.Zero;
                        var macBytes = new byte[6];
                        var macHandler = GCHandle.Alloc(macBytes, GCHandleType.Pinned);

                        var ptrNetworkMac = IntPtr.Zero;
                        var networkMacBytes = new byte[6];
                        var networkMacHandler = GCHandle.Alloc(networkMacBytes, GCHandleType.Pinned);
                        try
                        {
                            ptrDlpMac = Marshal.UnsafeAddrOfPinnedArrayElement(macBytes, 0);
                            CheckErrorCode(DLPApi.GetMac(instance.Pointer, ptrDlpMac));

                            ptrNetworkMac = Marshal.UnsafeAddrOfPinnedArrayElement(networkMacBytes, 0);
                            // Both arrays are pinned together, and both are freed in finally even
                            // if either native call throws.
                            CheckErrorCode(DLPApi.GetNetworkInterfaceMac(instance.Pointer, ptrNetworkMac));
                        }
                        finally
                        {
                            if (macHandler.IsAllocated)
                                macHandler.Free();
                            if (networkMacHandler.IsAllocated)
                                networkMacHandler.Free();
                        }
                        instance._dlpMac = macBytes;
                        instance._networkMac = networkMacBytes;
                        results.Add(instance);
                    }
                }
                return results;
            }
            finally
            {
                if (dlpPtrPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(dlpPtrPtr);
            }
        }

        /// <summary>
        /// Number of repeated sends TrySendCommand allows after the first repeat before it gives up
        /// and returns the last failing result.
        /// </summary>
        private int m_MaxRetry = 3;

        /// <summary>
        /// Used only by the static finders, which fill the fields through object initializers.
        /// </summary>
        private DLPDriver()
        {
        }

        /// <summary>
        /// Creates a native handle for a device whose MAC is already known, instead of discovering
        /// it. A failing Create throws, and _dlpPtr then holds whatever Create left in it.
        /// </summary>
        public DLPDriver(NetworkInterface netInterface, byte[] dlpMac)
        {
            var deviceName = @"\Device\NPF_" + netInterface.Id;
            _networkMac = netInterface.GetPhysicalAddress().GetAddressBytes();
            _dlpMac = dlpMac;
            CheckErrorCode(DLPApi.Create(deviceName, _networkMac, _dlpMac, ref _dlpPtr));
        }

        public byte[] NetworkMac => _networkMac;
        public byte[] DLPMac => _dlpMac;

        /// <summary>
        /// Connects and reports the native status through the out parameter. Runs under the
        /// instance lock so it cannot overlap a retried command.
        /// </summary>
        public bool Connect(out ConnectStatus status, bool raiseErrorIfNotOk = true)
        {
            lock (this)
            {
                CheckErrorCode(DLPApi.Connect(_dlpPtr, out status));
                // With raiseErrorIfNotOk set, any status other than CONNECT_OK closes the
                // connection and returns false rather than throwing.
                if (raiseErrorIfNotOk && status != ConnectStatus.CONNECT_OK)
                {
                    Close();
                    return false;
                }
                // With raiseErrorIfNotOk false, a non-OK status still initializes, as long as the
                // COMM_ERROR flag bits are not all set.
                if ((status & ConnectStatus.COMM_ERROR) != ConnectStatus.COMM_ERROR)
                {
                    // Device parameters such as N, FullHeight, DmdType and StrideBits are
                    // populated only here. Until then they keep their default values.
                    InitializeData();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Closes the device connection but keeps the handle, so Connect can be called again. The
        /// native result is not checked.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                DLPApi.Close(_dlpPtr);
            }
        }

        /// <summary>
        /// Reset and EncryptProcess run once under the lock, without the retry loop.
        /// </summary>
        public bool Reset()
        {
            lock (this)
            {
                CheckErrorCode(DLPApi.Reset(_dlpPtr, out var dlpre));
                return dlpre;
            }
        }
        public bool EncryptProcess()
        {
            lock (this)
            {
                CheckErrorCode(DLPApi.EncryptProcess(_dlpPtr, out var dlpre));
                return dlpre;
            }
        }


        /// <summary>
        /// Calls fuc, and while succComp rejects the result calls it again, sleeping 100 ms before
        /// every repeat except the first. With m_MaxRetry = 3 that is at most 5 calls and 3 sleeps;
        /// the last result is returned whether or not it passed. An exception thrown inside fuc,
        /// such as one from CheckErrorCode, leaves at once without a retry.
        /// </summary>
        private T TrySendCommand<T>(Func<T> fuc, Func<T, bool> succComp)
        {
            lock (this)
            {
                var retry = 0;
                var result = fuc();
                while (!succComp(result))
                {
                    // The first repeat follows the failed call immediately. Later repeats wait 100
                    // ms each.
                    if (retry > 0)
                    {
                        if (retry > m_MaxRetry)
                            return result;
                        else
                            System.Threading.Thread.Sleep(100);
                    }
                    result = fuc();
                    retry++;
                }
                return result;
            }
        }
        /// <summary>
        /// Boolean commands are repeated until the device answers true.
        /// </summary>
        private bool TrySendCommand(Func<bool> fuc)
        {
            return TrySendCommand(fuc, x => x);
        }
        /// <summary>
        /// A uint is never negative, so this predicate passes on the first call and these reads
        /// happen once.
        /// </summary>
        private uint TrySendCommand(Func<uint> fuc)
        {
            return TrySendCommand(fuc, x => x >= 0);
        }
        /// <summary>
        /// Signed results are repeated while they are negative. The double overload below uses the
        /// same rule.
        /// </summary>
        private int TrySendCommand(Func<int> fuc)
        {
            return TrySendCommand(fuc, x => x >= 0);
        }
        private double TrySendCommand(Func<double> fuc)
        {
            return TrySendCommand(fuc, x => x >= 0);
        }

        /// <summary>
        /// The method name is spelled "SetTriger"; callers must use it as it stands.
        /// </summary>
        public bool SetTriger(DLPTriggerMode triggerMode)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetTrigger(_dlpPtr, triggerMode, out var dlpre));

                return dlpre;
            });
        }

        /// <summary>
        /// Validates and adjusts the displayed row window against the device geometry read during
        /// Connect, stores it in StartRowNum and Rows, and then sends it. For XGA devices the rows
        /// argument is ignored.
        /// </summary>
        public bool SetDisplayRows(uint startRowNum, uint rows, bool throwException = true)
        {
            if (startRowNum < 0)
                throw new Exception($"dmd start line could't less than 0!");
            // For the XGA type the start row may be at most 432, and the row count is fixed at
            // 336.
            if (DmdType == DmdType.XGA)
            {
                if (startRowNum > 432)
                    throw new Exception($"dmd start line could't more than 432!");
                rows = 336;

            }
            else
            {
                if (throwException)
                {
                    // On controller version 5, N is an exponent and rows must be a multiple of 2^N
                    // − 1, with N = 0 treated as 1. For example, N = 3 gives n = 7. On other
                    // versions N is used directly.
                    var n = N;
                    if (ControllerVersion == 5)
                    {
                        if (n == 0)
                            n = 1;
                        n = ((uint)1 << (int)(n)) - 1;
                    }
                    // In strict mode, zero rows or a count that is not a multiple of n throws. For
                    // example, rows = 20 with n = 7 is rejected.
                    if (rows == 0 || rows % n != 0)
                        throw new Exception($"Controller version:{ControllerVersion}.dlp rows :{rows} must be divided by {n}");
                }
                else
                {
                    var n = N;
                    if (ControllerVersion == 5)
                    {
                        if (n == 0)
                            n = 1;
                        n = ((uint)1 << (int)(n)) - 1;
                    }
                    // In lenient mode, rows are rounded down to a multiple of n, with n as the
                    // floor. For example, 20 becomes 14 with n = 7, and 5 becomes 0 and then 7.
                    rows = rows / n * n;
                    if (rows == 0)
                        rows = n;
                }




                // The bound against FullHeight applies only to non-XGA devices.
                if (startRowNum + rows > FullHeight)
                    throw new Exception($"dlp total rows could't more than {FullHeight}!");
            }
            // The stored window is updated before the command is sent, so it reflects the request
            // even if the device does not accept it.
            StartRowNum = startRowNum;
            Rows = rows;
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetDisplayRows(_dlpPtr, startRowNum, rows, out var dlpre));
                return dlpre;
            });
        }

        public uint StartRowNum { get; private set; }

        public uint Rows { get; private set; }

        public bool SetDisplayColumns(uint startColNum, uint cols)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetDisplayColumns(_dlpPtr, startColNum, cols, out var dlpre));

                return dlpre;
            });
        }

        public bool Seek(uint stratline)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetDataStartLine(_dlpPtr, stratline, out var dlpre));
                return dlpre;
            });
        }

        public bool SetDisplayMode(DisplayMode param)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetDisplayMode(_dlpPtr, param, out var dlpre));
                return dlpre;
            });
        }
        public bool Float()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.Float(_dlpPtr, out var dlpre));
                return dlpre;
            });
        }
        /// <summary>
        /// Sends the simulated trigger interval unchanged. The double overload below converts a
        /// frequency instead.
        /// </summary>
        public bool SetFpgaTrigerInterval(uint span)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetSimulateTriggerInterval(_dlpPtr, span, out var dlpre));
                return dlpre;
            });
        }

        public bool SetFpgaTrigerInterval(double freq)
        {
            return TrySendCommand(() =>
            {
                // Converts a frequency to an interval of 1000 / freq, truncated. For example, freq
                // = 3 sends 333.
                CheckErrorCode(DLPApi.SetSimulateTriggerInterval(_dlpPtr, (uint)(1000 / freq), out var dlpre));
                return dlpre;
            });
        }

        public bool SetDisplayPitch(uint span)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetTriggerPitch(_dlpPtr, span, out var dlpre));
                return dlpre;
            });
        }

        public bool GetRamState(out RamState status)
        {
            // A lambda cannot assign an out parameter, so the state goes through this local. It
            // holds the value from the last attempt.
            RamState tstatus = default;
            var result = TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetRamState(_dlpPtr, out tstatus, out var dlpre));
                return dlpre;
            });
            status = tstatus;
            return result;
        }
        public IntPtr GetSendDataHandler()
        {
            CheckErrorCode(DLPApi.GetSendDataHandler(out var ptr));
            return ptr;
        }

        /// <summary>
        /// Send helpers repeat while the reported sent length is negative. The same buffer is
        /// resent whole on each attempt.
        /// </summary>
        public long SendData(byte[] gle)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SendData(_dlpPtr, gle, (ulong)gle.Length, out var sendLen));
                return sendLen;
            });
        }
        public int SendData(IntPtr gle, int len)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SendData(_dlpPtr, gle, (ulong)len, out var sendLen));

                return sendLen;
            });
        }

        public long SendStripData(byte[] gle, int stripRows)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SendStripGleData(_dlpPtr, gle, (ulong)gle.Length, stripRows, out var sendLen));

                return sendLen;
            });
        }
        public int SendStripData(IntPtr gle, int len, int stripRows)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SendStripGleData(_dlpPtr, gle, (ulong)len, stripRows, out var sendLen));

                return sendLen;
            });
        }

        public uint GetReg(uint regid)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetReg(_dlpPtr, regid, out var value));
                return value;
            });
        }

        public bool SetReg(uint regid, uint value)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetReg(_dlpPtr, regid, value, out var dlpre));
                return dlpre;
            });
        }

        public uint GetPsoCount()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetPsoCount(_dlpPtr, out var count));
                return count;
            });
        }


        public double GetBaseVelocity(uint startRows, uint totalRows)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetBaseVelocity(_dlpPtr, startRows, totalRows, out var velocity));

                return velocity;
            });
        }


        public uint GetRemaindPsoCount()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetRemaindPsoCount(_dlpPtr, out var count));
                return count;
            });
        }

        public long GetRemainedRows()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetRemainedRows(_dlpPtr, out var rows));
                return rows;
            });
        }



        /// <summary>
        /// The predicate always passes, so false is returned as a real answer instead of being
        /// retried.
        /// </summary>
        public bool GetSelfProtectionEnableStatus()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetSelfProtectionEnableStatus(_dlpPtr, out var enabled));
                return enabled;
            }, x => true);
        }
        public bool SetSelfProtectionEnableStatus(bool enabled)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetSelfProtectionEnableStatus(_dlpPtr, enabled, out var dlpre));
                return dlpre;
            });
        }

        public bool SetCompensationValue(bool comp, ref int pixelSize)
        {
            // A ref parameter cannot be captured by a lambda, so the value goes through a local.
            // The device may change it.
            var size= pixelSize;
            try
            {
                return TrySendCommand(() =>
                {
                    CheckErrorCode(DLPApi.SetCompensationValue(_dlpPtr,comp, ref size, out var dlpre));
                    return dlpre;
                });
            }
            finally
            {
                // Copies the possibly adjusted value back in finally, so the caller sees it even
                // when the command throws.
                pixelSize = size;
            }
        }


        [Obsolete("no longer supported,no effect", false)]
        public bool SetDataReadyThresholdRows(uint rows)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetDataReadyThresholdRows(_dlpPtr, rows, out var dlpre));
                return dlpre;
            });
        }

        [Obsolete("no longer supported,no effect", false)]
        public bool CheckDataReady(uint rows)
        {
            // Returns the ready flag from the last attempt. The retry loop keys on dlpre, not on
            // ready.
            bool ready = false;
            TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.CheckDataReady(_dlpPtr, rows, out ready, out var dlpre));
                return dlpre;
            });
            return ready;
        }

        public double GetFpgaTemperature()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetTemperature(_dlpPtr, out var temp));
                return temp;
            });
        }

        public DmdType DmdType { get; private set; }

        public uint Version { get; private set; }
        public uint ControllerVersion { get; private set; }
        public uint SerialNo { get; private set; }
        public uint CustomId { get; private set; }
        public uint N { get; private set; }
        public double Rad { get; private set; }
        public double Sin { get; private set; }
        public double Cos { get; private set; }
        public double Tan { get; private set; }
        public double Cot { get; private set; }
        public uint FullWidth { get; private set; }
        public uint FullHeight { get; private set; }
        public double PixelSize { get; private set; }
        public uint StrideBits { get; private set; }
        public double GridSize { get; private set; }

        /// <summary>
        /// Reads every device parameter in turn. Any failing call throws part way, which leaves the
        /// later properties at their previous values.
        /// </summary>
        private void InitializeData()
        {
            CheckErrorCode(DLPApi.GetVersion(_dlpPtr, out var version));
            Version = version;
            CheckErrorCode(DLPApi.GetSerialNo(_dlpPtr, out var serialNo));
            SerialNo = serialNo;
            CheckErrorCode(DLPApi.GetCustomId(_dlpPtr, out var custId));
            CustomId = custId;
            CheckErrorCode(DLPApi.GetN(_dlpPtr, out var n));
            N = n;
            CheckErrorCode(DLPApi.GetSin(_dlpPtr, out var sin));
            Sin = sin;
            CheckErrorCode(DLPApi.GetCos(_dlpPtr, out var cos));
            Cos = cos;
            CheckErrorCode(DLPApi.GetTan(_dlpPtr, out var tan));
            Tan = tan;
            CheckErrorCode(DLPApi.GetCot(_dlpPtr, out var cot));
            Cot = cot;
            CheckErrorCode(DLPApi.GetFullArea(_dlpPtr, out var width, out var height));
            FullWidth = width;
            FullHeight = height;
            CheckErrorCode(DLPApi.GetPixelSize(_dlpPtr, out var pixelSize));
            PixelSize = pixelSize;
            CheckErrorCode(DLPApi.GetStrideBits(_dlpPtr, out var stride));
            StrideBits = stride;
            CheckErrorCode(DLPApi.GetRad(_dlpPtr, out var rad));
            Rad = rad;
            CheckErrorCode(DLPApi.GetGridSize(_dlpPtr, out var gridSize));
            GridSize = gridSize;
            CheckErrorCode(DLPApi.GetDmdType(_dlpPtr, out var dmdType));
            DmdType = dmdType;
            CheckErrorCode(DLPApi.GetControllerVersion(_dlpPtr, out var ctlVersion));
            ControllerVersion = ctlVersion;
        }

        /// <summary>
        /// These getters call the device once, outside the lock and without retry.
        /// </summary>
        public int GetPaddingBits()
        {
            CheckErrorCode(DLPApi.GetPaddingBits(_dlpPtr, out var pads));
            return pads;
        }
        public uint GetDataBitsWidth()
        {
            CheckErrorCode(DLPApi.GetDataBitsWidth(_dlpPtr, out var width));
            return width;
        }

        public uint GetTriangleDataBitsWidth()
        {
            CheckErrorCode(DLPApi.GetTriangleDataBitsWidth(_dlpPtr, out var width));
            return width;
        }

        public double GetFaculaBoundingBoxWidth()
        {
            CheckErrorCode(DLPApi.GetFaculaBoundingBoxWidth(_dlpPtr, out var width));
            return width;
        }
        public double GetFaculaBoundingBoxHeight()
        {
            CheckErrorCode(DLPApi.GetFaculaBoundingBoxHeight(_dlpPtr, out var height));
            return height;
        }
        public double GetTriangleFaculaBoundingBoxWidth()
        {
            CheckErrorCode(DLPApi.GetTriangleFaculaBoundingBoxWidth(_dlpPtr, out var width));
            return width;
        }
        /// <summary>
        /// GetDisplayArea returns rows and columns together. Each getter keeps one of them and
        /// discards the other.
        /// </summary>
        public uint GetDisplayRows()
        {
            CheckErrorCode(DLPApi.GetDisplayArea(_dlpPtr, out var rows, out var _));
            return rows;
        }



        [Obsolete("GetDisplayrColumns()接口名称拼写错误,请使用GetDisplayColumns()接口")]
        public uint GetDisplayrColumns()
        {
            CheckErrorCode(DLPApi.GetDisplayArea(_dlpPtr, out var _, out var cols));
            return cols;
        }
        public uint GetDisplayColumns()
        {
            CheckErrorCode(DLPApi.GetDisplayArea(_dlpPtr, out var _, out var cols));
            return cols;
        }


        [Obsolete("推荐使用ShowBitmapEx(byte[] data,int imgStride,int imgHeight)方法", false)]
        public int ShowBitmap(byte[] data)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.ShowBitmap(_dlpPtr, data, (ulong)data.Length, out var dlpre));

                return dlpre;
            });
        }

        public int ShowBitmapEx(byte[] data, int imgStride, int imgHeight)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.ShowBitmapEx(_dlpPtr, data, imgStride, imgHeight, (ulong)data.Length, out var dlpre));

                return dlpre;
            });
        }

        public bool SetSimPsoCount(uint count)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetSimPsoCount(_dlpPtr, count, out var dlpre));
                return dlpre;
            });
        }

        /// <summary>
        /// The caller's gleDataPtr must point to a buffer large enough for the compressed output.
        /// The returned length tells how much of it was written.
        /// </summary>
        public static int CompressGLE(byte[] sData, IntPtr gleDataPtr)
        {
            CheckErrorCode(DLPApi.CompressGLE(sData, sData.Length, gleDataPtr, out var gleLen));
            return gleLen;
        }
        public static int CompressGLE(IntPtr sDataPtr, int sDataLen, IntPtr gleDataPtr)
        {
            CheckErrorCode(DLPApi.CompressGLE(sDataPtr, sDataLen, gleDataPtr, out int gleLen));
            return gleLen;
        }

        public static byte[] CompressGLE(byte[] sData)
        {
            // Allocates an output buffer eight times the input length, for example 800 bytes for
            // 100 input bytes. It is pinned so native code can write into it, and the result is
            // trimmed to the length that was actually written.
            var sArray = new byte[sData.Length * 8];
            var sArrayHandle = GCHandle.Alloc(sArray, GCHandleType.Pinned);
            try
            {
                var sPtr = Marshal.UnsafeAddrOfPinnedArrayElement(sArray, 0);
                var sLen = CompressGLE(sData, sPtr);
                return sArray.Take(sLen).ToArray();
            }
            finally
            {
                sArrayHandle.Free();
            }
        }
        public static byte[] CompressGLE(IntPtr sDataPtr, int sDataLen)
        {
            var sArray = new byte[sDataLen * 8];
            var sArrayHandle = GCHandle.Alloc(sArray, GCHandleType.Pinned);
            try
            {
                var sPtr = Marshal.UnsafeAddrOfPinnedArrayElement(sArray, 0);
                var sLen = CompressGLE(sDataPtr, sDataLen, sPtr);
                return sArray.Take(sLen).ToArray();
            }
            finally
            {
                sArrayHandle.Free();
            }
        }

        public static int DecompressGLE(byte[] gleData, IntPtr sDataPtr)
        {
            CheckErrorCode(DLPApi.DecompressGLE(gleData, gleData.Length, sDataPtr, out var sLen));
            return sLen;
        }
        public static int DecompressGLE(IntPtr gleDataPtr, int gleDataLen, IntPtr sDataPtr)
        {
            CheckErrorCode(DLPApi.DecompressGLE(gleDataPtr, gleDataLen, sDataPtr, out var sLen));
            return sLen;
        }

        public static byte[] DecompressGLE(byte[] gleData)
        {
            // Decompression output is given 128 times the compressed length. For example, 10 GLE
            // bytes get a 1280-byte buffer, and the result is trimmed to the returned length.
            var sArray = new byte[gleData.Length * 128];
            var sArrayHandle = GCHandle.Alloc(sArray, GCHandleType.Pinned);
            try
            {
                var sPtr = Marshal.UnsafeAddrOfPinnedArrayElement(sArray, 0);
                var sLen = DecompressGLE(gleData, sPtr);
                return sArray.Take(sLen).ToArray();
            }
            finally
            {
                sArrayHandle.Free();
            }
        }
        public static byte[] DecompressGLE(IntPtr gleDataPtr, int gleDataLen)
        {
            var sArray = new byte[gleDataLen * 128];
            var sArrayHandle = GCHandle.Alloc(sArray, GCHandleType.Pinned);
            try
            {
                var sPtr = Marshal.UnsafeAddrOfPinnedArrayElement(sArray, 0);
                var sLen = DecompressGLE(gleDataPtr, gleDataLen, sPtr);
                return sArray.Take(sLen).ToArray();
            }
            finally
            {
                sArrayHandle.Free();
            }
        }
        /// <summary>
        /// Converts a bitmap into a list of equally sized scan buffers. It needs StrideBits from
        /// Connect and the data width from the device. Both arrays stay pinned for the whole native
        /// call.
        /// </summary>
        public List<byte[]> GenerateScanDataFromBitmap(byte[] bmpData, int srcBitsPerPixel, int bmpStride, int bmpHeight, ScanDataGenerateDirection direction = ScanDataGenerateDirection.UpToDown)
        {
            // Bytes for one aligned column block over the bitmap height. For example, StrideBits =
            // 1024 and bmpHeight = 100 give 128 × 100 = 12800.
            var stridePerAlign = StrideBits / 8 * bmpHeight;
            var totalWidthBits = bmpStride / (GetDataBitsWidth() / 8) + 1; //补全bmpStride not 64 bits
            var scanData = new byte[stridePerAlign * totalWidthBits];
            var hSrc = GCHandle.Alloc(bmpData, GCHandleType.Pinned);
            var hSacn = GCHandle.Alloc(scanData, GCHandleType.Pinned);
            try
            {
                return TrySendCommand(() =>
                {
                    var pSrc = Marshal.UnsafeAddrOfPinnedArrayElement(bmpData, 0);
                    var pSacn = Marshal.UnsafeAddrOfPinnedArrayElement(scanData, 0);
                    CheckErrorCode(DLPApi.GenerateScanDataFromBitmap(_dlpPtr, pSrc, srcBitsPerPixel, bmpStride, bmpHeight, pSacn, out var scanSize, out var scanCount, direction));
                    var list = new List<byte[]>();
                    for (var i = 0; i < scanCount; i++)
                    {
                        // Splits the shared output buffer into scanCount consecutive slices of
                        // scanSize bytes each, copying every slice into its own array.
                        list.Add(scanData.Skip(i * scanSize).Take(scanSize).ToArray());
                    }
                    // The predicate always passes, so generation runs once.
                    return list;
                }, f => true);
            }
            finally
            {
                if (hSrc.IsAllocated)
                    hSrc.Free();
                if (hSacn.IsAllocated)
                    hSacn.Free();
            }


        }


        public static string GetLicenseDescription()
        {
            // Allocates a fixed 16 KiB buffer for the description and frees it in finally.
            var ptr = Marshal.AllocHGlobal(1024 * 16);
            try
            {
                var code = DLPApi.GetLicenseDescription(ptr, out var len);

                if (code == 0)
                {

                    // Reads exactly len bytes as ANSI text. Any nonzero result gives an empty
                    // string instead of an exception.
                    return Marshal.PtrToStringAnsi(ptr, len);
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }


        public static int GetLicenseInfo(out string licenseInfo)
        {
            var code = DLPApi.GetLicenseInfo(out var ptr);

            if (code == 0)
            {
                // Copies the text from a pointer returned by the native call up to its terminating
                // zero. The raw code is returned so callers can inspect it.
                licenseInfo = Marshal.PtrToStringAnsi(ptr);
            }
            else
            {
                licenseInfo = string.Empty;
            }
            return code;
        }


        /// <summary>
        /// Sends the license text as ASCII bytes pinned for the duration of the call. The native
        /// result is returned raw rather than passed through CheckErrorCode.
        /// </summary>
        public static int UpdateLicenseInfo(string licenseContent)
        {
            var licenseBytes = Encoding.ASCII.GetBytes(licenseContent);
            var licenseHandler = GCHandle.Alloc(licenseBytes, GCHandleType.Pinned);
            var pLicenseContent = Marshal.UnsafeAddrOfPinnedArrayElement(licenseBytes, 0);

            try
            {
                return DLPApi.UpdateLicense(pLicenseContent);
            }
            finally
            {
                if (licenseHandler.IsAllocated)
                    licenseHandler.Free();
            }
        }

        /// <summary>
        /// The native return code is not examined. Only the out flag is returned.
        /// </summary>
        public static bool IsSystemAdministrator()
        {
            DLPApi.IsSystemAdministrator(out var dlpre);
            return dlpre;
        }

        public bool SetCustomerId(uint customeId, uint serialNo)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetCustomerId(_dlpPtr, customeId, serialNo, out var dlpre));

                return dlpre;
            });
        }

        public bool SetOverclock(bool enable)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetOverclock(_dlpPtr, enable, out var dlpre));

                return dlpre;
            });
        }

        public bool SetMacAddress(ref uint macAddress)
        {
            // Keeps the value within 0..254 and writes the reduced value back to the caller before
            // sending. For example, 300 becomes 45.
            macAddress = macAddress % 255;
            var mac = macAddress;
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetMacAddress(_dlpPtr, mac, out var dlpre));

                return dlpre;
            });
        }

        [Obsolete("for test only,use uniformity mask instead")]
        public bool SetReduceRatio(ReduceRatio ratio)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetReduceRatio(_dlpPtr, ratio, out var dlpre));
                return dlpre;
            });
        }

        public bool SetReduceParameter(uint rowOffset, uint totalRows, uint totalColsStart, uint totalColsEnd)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetReduceParameter(_dlpPtr, rowOffset, totalRows, totalColsStart, totalColsEnd, out var dlpre));
                return dlpre;
            });
        }

        public bool SetVersion(uint version, uint n, DmdType dmd, uint controllerVersion)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetVersion(_dlpPtr, version, n, dmd, controllerVersion, out var dlpre));
                return dlpre;
            });
        }

        /// <summary>
        /// Releases the native handle once and clears it, so later calls see IntPtr.Zero. The
        /// disposing flag does not change what is done here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (_dlpPtr != IntPtr.Zero)
                {
                    DLPApi.Release(ref _dlpPtr);
                    _dlpPtr = IntPtr.Zero;
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs the same release when an instance is collected without Dispose.
        /// </summary>
        ~DLPDriver()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public int GetPacketCount()
        {
            CheckErrorCode(DLPApi.GetPacketCount(_dlpPtr, out var packetCount));
            return packetCount;
        }

        public void SetPacketCount(int packetCount)
        {
            CheckErrorCode(DLPApi.SetPacketCount(_dlpPtr, packetCount));
        }

        public int GetPacketSize()
        {
            CheckErrorCode(DLPApi.GetPacketSize(_dlpPtr, out var packetSize));
            return packetSize;
        }

        public void SetPacketSize(int packetSize)
        {
            CheckErrorCode(DLPApi.SetPacketSize(_dlpPtr, packetSize));
        }

        public int GetPacketInterval()
        {
            CheckErrorCode(DLPApi.GetPacketInterval(_dlpPtr, out var packetInterval));
            return packetInterval;
        }

        public void SetPacketInterval(int packetInterval)
        {
            CheckErrorCode(DLPApi.SetPacketInterval(_dlpPtr, packetInterval));
        }

        public TransmissionMode GetTransmissionMode()
        {
            CheckErrorCode(DLPApi.GetTransmissionMode(_dlpPtr, out var mode));
            return mode;
        }

        public void SetTransmissionMode(TransmissionMode mode)
        {
            DLPApi.SetTransmissionMode(_dlpPtr, mode);
        }

        /// <summary>
        /// Pins the firmware image for the call and passes the progress delegate to native code.
        /// Any exception, including an InvalidDlpException from CheckErrorCode, is turned into
        /// false.
        /// </summary>
        public bool UpdateFireware(byte[] bytes, ProgressEventHandler callback)
        {
            var ptrFw = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var fwBinPtr = Marshal.UnsafeAddrOfPinnedArrayElement(bytes, 0);
                CheckErrorCode(DLPApi.UpdateFireware(_dlpPtr, fwBinPtr, bytes.Length, callback));
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (ptrFw.IsAllocated)
                    ptrFw.Free();
            }
        }

        public int SendUniformityMask(byte[] data, int maskStride, int maskHeight)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SendUniformityMask(_dlpPtr, data, maskStride, maskHeight, (ulong)data.Length, out var dlpre));

                return dlpre;
            });
        }

        /// <summary>
        /// Returns -1 for a null array without contacting the device. Otherwise the pinned
        /// percentages are sent with resultData for native output, repeating while the result is
        /// negative.
        /// </summary>
        public int SetUniformity(int[] percent, UniformityMode mode, bool flip, IntPtr resultData)
        {
            if (percent == null)
            {
                return -1;
            }
            var percentHandle = GCHandle.Alloc(percent, GCHandleType.Pinned);
            try
            {
                return TrySendCommand(() =>
                {
                    var ptrPercent = Marshal.UnsafeAddrOfPinnedArrayElement(percent, 0);
                    CheckErrorCode(DLPApi.SetUniformity(_dlpPtr, ptrPercent, percent.Length, mode, flip, out var dlpre, resultData));
                    return dlpre;
                });
            }
            finally
            {
                if (percentHandle.IsAllocated)
                    percentHandle.Free();
            }
        }

        /// <summary>
        /// Same as the overload above, but passes IntPtr.Zero for the result buffer.
        /// </summary>
        public int SetUniformity(int[] percent, UniformityMode mode = UniformityMode.Scan, bool flip = false)
        {
            if (percent == null)
            {
                return -1;
            }
            var percentHandle = GCHandle.Alloc(percent, GCHandleType.Pinned);
            try
            {
                return TrySendCommand(() =>
                {
                    var ptrPercent = Marshal.UnsafeAddrOfPinnedArrayElement(percent, 0);
                    CheckErrorCode(DLPApi.SetUniformity(_dlpPtr, ptrPercent, percent.Length, mode, flip, out var dlpre, IntPtr.Zero));
                    return dlpre;
                });
            }
            finally
            {
                if (percentHandle.IsAllocated)
                    percentHandle.Free();
            }
        }

        public bool SetUniformityMaskOffset(int maskOffsetToStartLine)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetUniformityMaskOffset(_dlpPtr, maskOffsetToStartLine, out var dlpre));

                return dlpre;
            });
        }

        public int GetUniformityMaskOffset()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetUniformityMaskOffset(_dlpPtr, out var dlpre));

                return dlpre;
            });
        }

        public bool SetUniformityMaskEnable(bool maskEnable)
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.SetUniformityMaskEnable(_dlpPtr, maskEnable, out var dlpre));

                return dlpre;
            });
        }

        public bool GetUniformityMaskEnable()
        {
            return TrySendCommand(() =>
            {
                CheckErrorCode(DLPApi.GetUniformityMaskEnable(_dlpPtr, out var dlpre));

                // The predicate always passes, so the flag is read once and false is a valid
                // answer.
                return dlpre;
            }, x => true);
        }
    }
}
