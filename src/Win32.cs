/*
 * Declares the native constants, structs and imports used to find wheels and parse their reports.
 * Enumeration gets the HID class GUID, sizes and then fills the interface list, opens each path
 * with CreateFile, and reads HIDP_CAPS through preparsed data. Report parsing gets preparsed data
 * again, lists the pressed button usages into DEVICE_STATE.Buttons and frees it. Each successful
 * HidD_GetPreparsedData is paired with a HidD_FreePreparsedData.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace SOLSALIO
{
    /// <summary>
    /// The P/Invoke layer: every call into kernel32, hid.dll and cfgmgr32.dll goes through here.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// HIDP_REPORT_TYPE HidP_Input.
        /// </summary>
        public const int HidP_Input = 0;
        /// <summary>
        /// HidP_GetUsages returns this status on success; FWHid treats any other value as failure.
        /// </summary>
        public const int HIDP_STATUS_SUCCESS = 0x00110000;
        /// <summary>
        /// Flag 0 asks only for interfaces of devices that are present now.
        /// </summary>
        public const uint CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0;
        /// <summary>
        /// GetHidInterfacePaths returns an empty array on any other result.
        /// </summary>
        public const uint CR_SUCCESS = 0;

        /// <summary>
        /// The pressed buttons of one report, indexed by HID usage - 1.
        /// </summary>
        public struct DEVICE_STATE
        {
            /// <summary>
            /// Must be created through the constructor, because GetDeviceState reads
            /// Buttons.Length.
            /// </summary>
            public bool[] Buttons;

            public DEVICE_STATE(ushort maxButtons)
            {
                // The length also caps what is kept: with 32, usages 1 to 32 map to indices 0 to
                // 31 and usage 33 is dropped.
                Buttons = new bool[maxButtons];
            }
        }

        /// <summary>
        /// hid.dll's HIDP_CAPS. Only the leading fields are named; the reserved and count fields
        /// that follow are covered by the 64-byte size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        public struct HIDP_CAPS
        {
            /// <summary>
            /// The order must follow the native struct, since the layout is sequential;
            /// InputReportByteLength sizes the FileStream buffer.
            /// </summary>
            public ushort Usage;
            public ushort UsagePage;
            public ushort InputReportByteLength;
            public ushort OutputReportByteLength;
            public ushort FeatureReportByteLength;
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(SafeFileHandle hFile, IntPtr lpBuffer, uint nNumberOfBytesToWrite, ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern void HidD_GetHidGuid(out Guid HidGuid);

        /// <summary>
        /// U1 because hid.dll returns a one-byte BOOLEAN, not a four-byte BOOL.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, out IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern int HidP_GetCaps(IntPtr PreparsedData, out HIDP_CAPS Capabilities);

        /// <summary>
        /// On input UsageLength is the capacity of UsageList; on return it is the number of usages
        /// written.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        public static extern int HidP_GetUsages(int ReportType, ushort UsagePage, ushort LinkCollection, ushort[] UsageList, ref uint UsageLength, IntPtr PreparsedData, byte[] Report, uint ReportLength);

        /// <summary>
        /// The length is in characters and counts the terminators, so 1 means an empty list.
        /// </summary>
        [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_List_SizeW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint CM_Get_Device_Interface_List_Size(out uint pulLen, ref Guid InterfaceClassGuid, string pDeviceID, uint ulFlags);

        /// <summary>
        /// BufferLen must be at least the size just returned, or the call fails.
        /// </summary>
        [DllImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_ListW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint CM_Get_Device_Interface_List(ref Guid InterfaceClassGuid, string pDeviceID, char[] Buffer, uint BufferLen, uint ulFlags);
    }
}
