namespace Evvovik.IO.Usb.Hid
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// The Windows API (kernel32, hid, setupapi) that <see cref="HumanInterfaceDevice"/> uses to
    /// find a HID device interface, open its device file and read its report lengths.
    /// </summary>
    public abstract class Win32
    {
        /// <summary>
        /// The device interface class of HID devices (the value HidD_GetHidGuid returns).
        /// </summary>
        protected static readonly Guid HidGuid = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        /// <summary>
        /// The SafeFileHandle closes the handle when it is disposed or finalized. Check IsInvalid
        /// for failure; with SetLastError, Marshal.GetLastWin32Error gives the reason.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
            IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// The preparsed data is unmanaged memory that belongs to the caller. Give it back through
        /// HidD_FreePreparsedData.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        protected static extern bool HidD_GetPreparsedData(SafeFileHandle hidDeviceObject, out IntPtr preparsedData);

        /// <summary>
        /// Private, so callers go through the wrapper that clears the pointer.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_FreePreparsedData", SetLastError = true)]
        private static extern bool FreePreparsedData(IntPtr preparsedData);

        /// <summary>
        /// Frees the preparsed data and clears the pointer, so it cannot be freed twice.
        /// </summary>
        protected static bool HidD_FreePreparsedData(ref IntPtr preparsedData)
        {
            var result = FreePreparsedData(preparsedData);
            // Cleared even when the free fails, so a second call never frees the same block.
            preparsedData = IntPtr.Zero;
            return result;
        }

        /// <summary>
        /// Returns a status code, not a BOOL, so success cannot be tested as non-zero.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        protected static extern int HidP_GetCaps(IntPtr preparsedData, out HIDP_CAPS capabilities);

        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE, not zero. A valid set must be released
        /// with SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, uint flags);

        /// <summary>
        /// memberIndex counts from 0, and the enumeration ends when the call returns false with
        /// ERROR_NO_MORE_ITEMS. Size in deviceInterfaceData must be set before the call.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData,
            ref Guid interfaceClassGuid, uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        /// <summary>
        /// With a zero pointer and size 0, this call fails but fills requiredSize. It is the first
        /// of the two calls for the detail.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize, ref uint requiredSize, IntPtr deviceInfoData);

        /// <summary>
        /// The second call: deviceInterfaceDetailDataSize must be at least requiredSize, and the
        /// struct's Size must be FixedPartSize.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        protected static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize, ref uint requiredSize, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [StructLayout(LayoutKind.Sequential)]
        protected struct HIDP_CAPS
        {
            public ushort Usage;
            public ushort UsagePage;
            public ushort InputReportByteLength;
            public ushort OutputReportByteLength;
            public ushort FeatureReportByteLength;
            /// <summary>
            /// The 17 reserved words keep the counts that follow at the offsets of the native
            /// HIDP_CAPS.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public ushort[] Reserved;
            public ushort NumberLinkCollectionNodes;
            public ushort NumberInputButtonCaps;
            public ushort NumberInputValueCaps;
            public ushort NumberInputDataIndices;
            public ushort NumberOutputButtonCaps;
            public ushort NumberOutputValueCaps;
            public ushort NumberOutputDataIndices;
            public ushort NumberFeatureButtonCaps;
            public ushort NumberFeatureValueCaps;
            public ushort NumberFeatureDataIndices;
        }

        [StructLayout(LayoutKind.Sequential)]
        protected struct SP_DEVICE_INTERFACE_DATA
        {
            /// <summary>
            /// Must hold Marshal.SizeOf of this struct before the struct is passed in.
            /// </summary>
            public int Size;
            public Guid InterfaceClassGuid;
            public int Flags;
            /// <summary>
            /// IntPtr, so the struct has its native size in both 32-bit and 64-bit processes.
            /// </summary>
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        protected struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            /// <summary>
            /// The size of the structure's fixed part (cbSize and the first character), which is
            /// what SetupAPI expects in <see cref="Size"/>: 8 in a 64-bit process, 6 in a 32-bit one.
            /// </summary>
            public static readonly int FixedPartSize = IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize;

            /// <summary>
            /// Must be FixedPartSize, not the marshalled size of the whole struct.
            /// </summary>
            public int Size;

            /// <summary>
            /// A path longer than 255 characters plus its terminator does not fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }
    }
}
