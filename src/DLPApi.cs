/*
 * Declares the managed entry points into the native dralato.dlp.driver.dll library through
 * platform invoke, with no logic or state beyond two constants. Device operations take the IntPtr
 * handle produced by FindDlp, Create or CreateSimulate, while FindDlpEx and FindAllDevices fill a
 * list the caller supplies instead. Most calls return a native ERROR_CODE, and many setters also
 * return a separate out bool, so a caller has two results to check. Data crosses either as managed
 * byte arrays that the marshaller pins or copies for the call, or as raw IntPtr buffers whose size
 * and lifetime the caller manages.
 */
using System;
using System.Runtime.InteropServices;

namespace dralato.dlp.driver.interop
{
    /// <summary>
    /// Has no access modifier, so it is internal, and it holds only extern declarations, so nothing
    /// needs to be constructed or initialised before a call.
    /// </summary>
    static class DLPApi
    {
        /// <summary>
        /// Applies to every declaration below. It decides how the four string parameters, the
        /// network interface names, are turned into narrow char pointers. Because ExactSpelling is
        /// left false, it also lets the runtime look for an A-suffixed export when the exact
        /// entry-point name is not found.
        /// </summary>
        const CharSet m_targetCharSet = CharSet.Ansi;
        /// <summary>
        /// Resolved by the platform loader on the first call to any method here. If the library
        /// cannot be loaded, that call throws DllNotFoundException, and a missing export throws
        /// EntryPointNotFoundException, both at call time rather than at startup.
        /// </summary>
        const string m_assemblyName = "dralato.dlp.driver.dll";

        #region fundamental api

        /// <summary>
        /// Takes no device handle and returns a native pointer through handlerPtr; nothing in this
        /// class reads or frees it.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "GetSendDataHandler", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE GetSendDataHandler(out IntPtr handlerPtr);

        /// <summary>
        /// Looks up a device by its own MAC address and returns the handle through dlp; the array
        /// is declared six bytes long, so callers pass exactly six bytes.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "findDlpFromDlpMacAddress", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE FindDlp([MarshalAs(UnmanagedType.LPArray, SizeConst = 6), In] byte[] dlpMac, out IntPtr dlp);

        /// <summary>
        /// A FindDlp overload bound to a different native export: it searches from a network
        /// interface, given by name and six-byte MAC, and returns a single handle.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "findDlpFromNpfName", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE FindDlp(string networkInterfaceNetName, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6), In] byte[] networkInterfaceMac, out IntPtr dlp);

        /// <summary>
        /// Unlike FindDlp, the results go into dlpPtrList, a block of unmanaged memory the caller
        /// allocates; the marshaller neither sizes nor frees it, and dlpCount returns a count
        /// alongside the ERROR_CODE.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "findDlpFromNpfNameEx", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE FindDlpEx(string networkInterfaceNetName, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6), In] byte[] networkInterfaceMac, IntPtr dlpPtrList, out int dlpCount);

        /// <summary>
        /// Same caller-owned list and count contract as FindDlpEx, without a network interface name
        /// or MAC to narrow the search.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "findAllDevices", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE FindAllDevices(IntPtr dlpPtrList, out int dlpCount);

        /// <summary>
        /// The handle is passed by ref, so its current value goes in and native code can write a
        /// new one back; the interface name and both MACs follow the same six-byte rule as FindDlp.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "create", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE Create(string networkInterfaceNetName, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6), In] byte[] networkInterfaceMac, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6), In] byte[] dlpMac, ref IntPtr dlp);

        /// <summary>
        /// The connection outcome arrives in ConnectStatus, separately from the returned
        /// ERROR_CODE.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "connectDlp", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE Connect(IntPtr dlp, out ConnectStatus connected);

        /// <summary>
        /// Takes the handle by value, so native code cannot change the caller's variable, unlike
        /// Release.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "closeDlp", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE Close(IntPtr dlp);

        /// <summary>
        /// Passed by ref, so native code receives the address of the caller's handle variable and
        /// can overwrite it; other copies of the same IntPtr held elsewhere are not updated by
        /// this.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "releaseDlp", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE Release(ref IntPtr dlp);


        /// <summary>
        /// dlpmac is an unmanaged buffer the caller allocates and native code writes into; the
        /// bytes have to be copied out, for example with Marshal.Copy, before the buffer is freed.
        /// The marshaller checks no size here.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getDlpMac", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE GetMac(IntPtr dlp, IntPtr dlpmac);

        /// <summary>
        /// Same caller-buffer pattern as GetMac, this time for the network interface MAC.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getNetworkInterfaceMac", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE GetNetworkInterfaceMac(IntPtr dlp, IntPtr networkMac);

        #endregion

        #region configuration api

        /// <summary>
        /// The I1 attribute marshals the boolean as one byte instead of the default four-byte Win32
        /// BOOL. Every boolean in this class carries it except the out results of
        /// IsSystemAdministrator and EncryptProcess.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "resetDlp", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE Reset(IntPtr dlp, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// The get and set pairs that follow share one shape. Getters return the value through an
        /// out parameter and setters pass it by value. Both return an ERROR_CODE that is explicitly
        /// marshalled as a four-byte integer.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getPacketSize", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetPacketSize(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] out int packetSize);

        [DllImport(m_assemblyName, EntryPoint = "setPacketSize", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetPacketSize(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] int packetSize);

        [DllImport(m_assemblyName, EntryPoint = "getPacketCount", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetPacketCount(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] out int packetCount);

        [DllImport(m_assemblyName, EntryPoint = "setPacketCount", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetPacketCount(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] int packetCount);

        [DllImport(m_assemblyName, EntryPoint = "getPacketInterval", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetPacketInterval(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] out int packetInterval);

        [DllImport(m_assemblyName, EntryPoint = "setPacketInterval", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetPacketInterval(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] int packetInterval);

        /// <summary>
        /// TransmissionMode is marshalled as I4, so its values cross the boundary as four-byte
        /// integers in both directions.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getTransmissionMode", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetTransmissionMode(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] out TransmissionMode mode);

        [DllImport(m_assemblyName, EntryPoint = "setTransmissionMode", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetTransmissionMode(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I4)] TransmissionMode mode);

        #endregion   


        #region display and uniformity related

        /// <summary>
        /// The array is passed as a pointer to its first element for the duration of the call only,
        /// and native code receives no array length, only len. resetDataLen is an output separate
        /// from the ERROR_CODE.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "showBitmap", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE ShowBitmap(IntPtr dlp, [MarshalAs(UnmanagedType.LPArray), In] byte[] bitmapData, UInt64 len, out int resetDataLen);

        /// <summary>
        /// Adds image geometry: imgStride is the byte width of one row and imgHeight is the row
        /// count. An image with a 512-byte stride and 100 rows therefore spans 51,200 bytes. len is
        /// still passed on its own.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "showBitmapEx", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE ShowBitmapEx(IntPtr dlp, [MarshalAs(UnmanagedType.LPArray), In] byte[] bitmapData, int imgStride, int imgHeight, UInt64 len, out int resetDataLen);

        /// <summary>
        /// Same array-plus-geometry layout as ShowBitmapEx, applied to mask data instead of an
        /// image.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "sendUniformityMask", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SendUniformityMask(IntPtr dlp, [MarshalAs(UnmanagedType.LPArray), In] byte[] maskData, int maskStride, int maskHeight, UInt64 len, out int resetDataLen);

        /// <summary>
        /// uniformityPercent and result are raw pointers to memory the caller allocates and keeps
        /// alive until the call returns. dataSize is passed because native code cannot learn a
        /// buffer's size from an IntPtr.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setUniformity", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetUniformity(IntPtr dlp, IntPtr uniformityPercent, int dataSize, UniformityMode mode, [MarshalAs(UnmanagedType.I1)] bool flip, out int resetDataLen, IntPtr result);

        /// <summary>
        /// Paired with GetUniformityMaskOffset below; the setter adds an out boolean that is
        /// separate from the ERROR_CODE.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setUniformityMaskOffset", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetUniformityMaskOffset(IntPtr dlp, int maskOffsetToStartLine, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "getUniformityMaskOffset", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE GetUniformityMaskOffset(IntPtr dlp, out int maskOffsetToStartLine);

        /// <summary>
        /// The input flag and the output flag are both one-byte booleans, so each needs its own I1
        /// attribute.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setUniformityMaskEnable", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetUniformityMaskEnable(IntPtr dlp, [MarshalAs(UnmanagedType.I1)] bool maskEnable, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "getUniformityMaskEnable", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE GetUniformityMaskEnable(IntPtr dlp, [MarshalAs(UnmanagedType.I1)] out bool maskEnable);

        [DllImport(m_assemblyName, EntryPoint = "setTriggerMode", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetTrigger(IntPtr dlp, DLPTriggerMode mode, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// Start and count are unsigned, so a negative int cast to UInt32 in an unchecked context
        /// wraps to a large value, for example -1 becomes 4294967295.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setDisplayRows", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetDisplayRows(IntPtr dlp, UInt32 startRowNum, UInt32 rows, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// Column counterpart of SetDisplayRows, with the same unsigned start-and-count arguments.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setDisplayColumns", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetDisplayColumns(IntPtr dlp, UInt32 startColumnNum, UInt32 columns, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "setDataStartLine", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetDataStartLine(IntPtr dlp, UInt32 startLine, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// DisplayMode is passed by value, so the marshaller copies the struct for the call and the
        /// caller never sees changes native code makes to it.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setDisplayMode", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetDisplayMode(IntPtr dlp, [MarshalAs(UnmanagedType.Struct), In] DisplayMode param, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "floatDlp", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE Float(IntPtr dlp, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// Reports through an out boolean named state rather than sucess, in the same one-byte
        /// form.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setDlpSimulateTriggerInterval", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetSimulateTriggerInterval(IntPtr dlp, UInt32 span, [MarshalAs(UnmanagedType.I1)] out bool state);

        [DllImport(m_assemblyName, EntryPoint = "setTriggerPitch", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetTriggerPitch(IntPtr dlp, UInt32 span, [MarshalAs(UnmanagedType.I1)]out bool sucess);

        /// <summary>
        /// RamState comes back through out, so all of its fields are filled by native code. The out
        /// bool is a second result beside the ERROR_CODE.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getRamState", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE GetRamState(IntPtr dlp, [MarshalAs(UnmanagedType.Struct), Out] out RamState status, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        #endregion

        #region glebuffer related

        /// <summary>
        /// Two overloads bind to the same sendData export. This one pins or copies a managed array
        /// for the call. The IntPtr form below sends memory the caller already holds, and that
        /// memory must stay valid until the call returns.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "sendData", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SendData(IntPtr dlp, [MarshalAs(UnmanagedType.LPArray), In] byte[] gle, UInt64 len, [MarshalAsAttribute(UnmanagedType.I4)] out int resetDataLen);

        [DllImport(m_assemblyName, EntryPoint = "sendData", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SendData(IntPtr dlp, IntPtr gle, UInt64 len, [MarshalAsAttribute(UnmanagedType.I4)] out int resetLength);

        /// <summary>
        /// Strip variant of SendData, with the same managed-array and IntPtr overload pair;
        /// stripRows is passed alongside the byte length.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "sendStripGleData", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SendStripGleData(IntPtr dlp, [MarshalAs(UnmanagedType.LPArray), In] byte[] gle, UInt64 len, int stripRows, [MarshalAsAttribute(UnmanagedType.I4)] out int resetDataLen);

        [DllImport(m_assemblyName, EntryPoint = "sendStripGleData", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SendStripGleData(IntPtr dlp, IntPtr gle, UInt64 len, int stripRows, [MarshalAsAttribute(UnmanagedType.I4)] out int resetLength);

        #endregion


        #region DLP Status
        /// <summary>
        /// Raw register access by numeric id; SetReg below adds an out boolean beside the
        /// ERROR_CODE.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getDlpReg", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetReg(IntPtr dlp, UInt32 regid, out UInt32 value);

        [DllImport(m_assemblyName, EntryPoint = "setDlpReg", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetReg(IntPtr dlp, UInt32 regid, UInt32 value, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "getTemperature", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetTemperature(IntPtr dlp, out Double temperature);

        [DllImport(m_assemblyName, EntryPoint = "getPsoCount", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetPsoCount(IntPtr dlp, out UInt32 psoCount);

        [DllImport(m_assemblyName, EntryPoint = "getRemaindPsoCount", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetRemaindPsoCount(IntPtr dlp, out UInt32 psoCount);

        [DllImport(m_assemblyName, EntryPoint = "getRemainedRows", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetRemainedRows(IntPtr dlp, out UInt32 remainedRows);

        [DllImport(m_assemblyName, EntryPoint = "getSelfProtectionEnableStatus", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetSelfProtectionEnableStatus(IntPtr dlp, [MarshalAs(UnmanagedType.I1)] out bool enabled);


        /// <summary>
        /// enabled is an input and sucess is an output, and both cross as one-byte booleans.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setSelfProtectionEnableStatus", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetSelfProtectionEnableStatus(IntPtr dlp, [MarshalAs(UnmanagedType.I1)] bool enabled, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// pixelSize is passed by ref, so native code receives its address and can both read and
        /// change the caller's value.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setCompensationValue", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetCompensationValue(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I1)] bool comp, ref Int32 pixelSize, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "setDataReadyThresholdRows", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetDataReadyThresholdRows(IntPtr dlp, UInt32 rows, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// Returns two booleans besides the ERROR_CODE: ready and sucess are separate outputs, so a
        /// caller checks both as well as the code.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "checkDataReady", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE CheckDataReady(IntPtr dlp, UInt32 rows, [MarshalAs(UnmanagedType.I1)] out bool ready, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "getDmdType", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetDmdType(IntPtr dlp, out DmdType dmdType);

        /// <summary>
        /// startRows and totalRows are unsigned inputs; the result comes back as a double through
        /// out.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getBaseVelocity", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetBaseVelocity(IntPtr dlp, UInt32 startRows, UInt32 totalRows, out Double baseVelocity);

        [DllImport(m_assemblyName, EntryPoint = "getControllerVersion", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetControllerVersion(IntPtr dlp, out UInt32 controllerType);

        /// <summary>
        /// Returns a handle through out, as FindDlp does, and that handle is used with the same
        /// handle-taking calls; SetSimPsoCount below also takes one.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "createSimulateDlp", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE CreateSimulate(string networkInterfaceNetName, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6), In] byte[] networkInterfaceMac, out IntPtr dlp);

        [DllImport(m_assemblyName, EntryPoint = "setSimPsoCount", CharSet = m_targetCharSet)]
        internal extern static ERROR_CODE SetSimPsoCount(IntPtr dlp, UInt32 count, [MarshalAs(UnmanagedType.I1)] out bool sucess);
        #endregion

        #region GLE handlers
        /// <summary>
        /// Declared public, but the enclosing class is internal, so these stay visible only inside
        /// this assembly. Each export has a managed-array overload and an IntPtr overload.
        /// gleBuffrPtr is an output buffer the caller allocates, and gleBuffrLength returns a
        /// length.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "compressGLE", CharSet = m_targetCharSet)]
        public extern static ERROR_CODE CompressGLE([MarshalAs(UnmanagedType.LPArray), In] byte[] sData, int sDataLen, IntPtr gleBuffrPtr, out int gleBuffrLength);


        [DllImport(m_assemblyName, EntryPoint = "compressGLE", CharSet = m_targetCharSet)]
        public extern static ERROR_CODE CompressGLE(IntPtr sData, int sDataLen, IntPtr gleBuffrPtr, out int gleBuffrLength);

        /// <summary>
        /// Mirror of CompressGLE with the same overload pair and a caller-owned output buffer,
        /// sBuffrPtr, whose length comes back in sBuffrLength.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "decompressGLE", CharSet = m_targetCharSet)]
        public extern static ERROR_CODE DecompressGLE([MarshalAs(UnmanagedType.LPArray), In] byte[] gleData, int gleDataLen, IntPtr sBuffrPtr, out int sBuffrLength);

        [DllImport(m_assemblyName, EntryPoint = "decompressGLE", CharSet = m_targetCharSet)]
        public extern static ERROR_CODE DecompressGLE(IntPtr gleData, int gleDataLen, IntPtr sBuffrPtr, out int sBuffrLength);


        #endregion

        #region factory DLP studio api

        /// <summary>
        /// The getters in this region all take the handle and return their values through out
        /// parameters with an ERROR_CODE status; the setters further down add an out boolean.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getVersion", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetVersion(IntPtr dlp, out UInt32 version);

        [DllImport(m_assemblyName, EntryPoint = "getSerialNo", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetSerialNo(IntPtr dlp, out UInt32 serialNo);

        [DllImport(m_assemblyName, EntryPoint = "getCustomId", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetCustomId(IntPtr dlp, out UInt32 customId);

        [DllImport(m_assemblyName, EntryPoint = "getN", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetN(IntPtr dlp, out UInt32 n);

        [DllImport(m_assemblyName, EntryPoint = "getSin", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetSin(IntPtr dlp, out Double sin);

        [DllImport(m_assemblyName, EntryPoint = "getCos", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetCos(IntPtr dlp, out Double cos);

        [DllImport(m_assemblyName, EntryPoint = "getTan", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetTan(IntPtr dlp, out Double tan);

        [DllImport(m_assemblyName, EntryPoint = "getCot", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetCot(IntPtr dlp, out Double cot);

        /// <summary>
        /// The full area comes back as width then height, while GetDisplayArea returns rows then
        /// columns, so the order of the two outputs differs between them.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getFullArea", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetFullArea(IntPtr dlp, out UInt32 fullWidth, out UInt32 fullHeight);

        [DllImport(m_assemblyName, EntryPoint = "getDisplayArea", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetDisplayArea(IntPtr dlp, out UInt32 rows, out UInt32 columns);

        [DllImport(m_assemblyName, EntryPoint = "getPixelSize", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetPixelSize(IntPtr dlp, out Double pixelSize);

        [DllImport(m_assemblyName, EntryPoint = "getStrideBits", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetStrideBits(IntPtr dlp, out UInt32 strideBits);

        /// <summary>
        /// The only signed bit count in this group; the stride and data bit widths here are all
        /// UInt32.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "getPaddingBits", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetPaddingBits(IntPtr dlp, out Int32 paddingBits);

        [DllImport(m_assemblyName, EntryPoint = "getRad", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetRad(IntPtr dlp, out Double rad);

        [DllImport(m_assemblyName, EntryPoint = "getGridSize", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetGridSize(IntPtr dlp, out Double gridSize);

        [DllImport(m_assemblyName, EntryPoint = "getDataBitsWidth", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetDataBitsWidth(IntPtr dlp, out UInt32 dataBitsWidth);

        [DllImport(m_assemblyName, EntryPoint = "getTriangleDataBitsWidth", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetTriangleDataBitsWidth(IntPtr dlp, out UInt32 triangleDataBitsWidth);

        [DllImport(m_assemblyName, EntryPoint = "getFaculaBoundingBoxWidth", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetFaculaBoundingBoxWidth(IntPtr dlp, out Double faculaBoundingBoxWidth);

        [DllImport(m_assemblyName, EntryPoint = "getFaculaBoundingBoxHeight", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetFaculaBoundingBoxHeight(IntPtr dlp, out Double faculaBoundingBoxHeighth);

        [DllImport(m_assemblyName, EntryPoint = "getTriangleFaculaBoundingBoxWidth", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GetTriangleFaculaBoundingBoxWidth(IntPtr dlp, out Double triangleFaculaBoundingBoxWidth);

        [DllImport(m_assemblyName, EntryPoint = "setCustomerID", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetCustomerId(IntPtr dlp, UInt32 customerId, UInt32 serialNo, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "setOverclock", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetOverclock(IntPtr dlp, [MarshalAsAttribute(UnmanagedType.I1)] bool enable, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// The address is passed as a single UInt32, not as the six-byte arrays used by FindDlp and
        /// Create.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setMacAddress", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetMacAddress(IntPtr dlp, UInt32 macAddress, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "setReduceRatio", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetReduceRatio(IntPtr dlp, ReduceRatio ratio, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        [DllImport(m_assemblyName, EntryPoint = "setReduceParameter", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetReduceParameter(IntPtr dlp, UInt32 rowOffset, UInt32 totalRows, UInt32 totalColsStart, UInt32 totalColsEnd, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// Takes the same DmdType enum that GetDmdType returns through its out parameter.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "setVersion", CharSet = m_targetCharSet)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE SetVersion(IntPtr dlp, UInt32 version, UInt32 n, DmdType dmd, UInt32 controllerVersion, [MarshalAs(UnmanagedType.I1)] out bool sucess);

        /// <summary>
        /// From here on the declarations set CallingConvention.Cdecl, while those above use the
        /// platform default, which is stdcall on 32-bit Windows; on x64 the two conventions
        /// coincide. The out bool has no I1 attribute, so it is marshalled as a four-byte Win32
        /// BOOL, and the method returns nothing to check.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "dlp_is_systenm_administrator", CharSet = m_targetCharSet, CallingConvention = CallingConvention.Cdecl)]
        internal extern static void IsSystemAdministrator(out bool result);

        /// <summary>
        /// Like IsSystemAdministrator, result uses the default four-byte BOOL marshalling rather
        /// than I1, while the status still comes back as an ERROR_CODE.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "dlp_encrypt", CharSet = m_targetCharSet, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE EncryptProcess(IntPtr dlp, out bool result);

        /// <summary>
        /// Returns a plain Int32 rather than ERROR_CODE; licenseDes is passed as a raw pointer and
        /// strLen comes back as an output length.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "dlp_getLicenseDescription", CharSet = m_targetCharSet, CallingConvention = CallingConvention.Cdecl)]
        internal extern static Int32 GetLicenseDescription(IntPtr licenseDes, out Int32 strLen);

        /// <summary>
        /// Native code returns a pointer through out; the marshaller neither copies nor releases
        /// the memory it points to.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "dlp_getLicenseInfo", CharSet = m_targetCharSet, CallingConvention = CallingConvention.Cdecl)]
        internal extern static Int32 GetLicenseInfo(out IntPtr licenseInfo);

        /// <summary>
        /// Takes a raw pointer and returns a plain Int32, like the other license calls.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "dlp_updateLicense", CharSet = m_targetCharSet, CallingConvention = CallingConvention.Cdecl)]
        internal extern static Int32 UpdateLicense(IntPtr licenseInfo);

        /// <summary>
        /// handler is marshalled as a function pointer, and the runtime keeps the delegate alive
        /// only for the duration of this call. If native code calls it after returning, the caller
        /// must hold its own reference to the delegate. dataLength is passed because data is a bare
        /// pointer.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "updateFireware", CharSet = m_targetCharSet, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE UpdateFireware(IntPtr dlp, IntPtr data, int dataLength, ProgressEventHandler handler);

        /// <summary>
        /// bmpStride and bmpHeight describe the source image at bmpData, so a bitmap with a
        /// 1,000-byte stride and 800 rows covers 800,000 bytes. scanData is an output buffer the
        /// caller allocates, and stripByteSize and stripCount come back as outputs.
        /// </summary>
        [DllImport(m_assemblyName, EntryPoint = "generateScanDataFromBitmap", CharSet = m_targetCharSet, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        internal extern static ERROR_CODE GenerateScanDataFromBitmap(IntPtr dlp, IntPtr bmpData, int srcBitsPerPixel, int bmpStride, int bmpHeight, IntPtr scanData, out int stripByteSize, out int stripCount,
ScanDataGenerateDirection direction);

        #endregion

    }
}
