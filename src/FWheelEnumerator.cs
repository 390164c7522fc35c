using Microsoft.Win32.SafeHandles;
using SOLSALIO;
using System;
using System.Collections.Generic;
using System.IO;

namespace WindowsFormsApp1
{
    /// <summary>
    /// Finds the connected wheels among the present HID interfaces, opens each one and reads its
    /// settings. WheelList keeps the order in which Windows lists the interfaces.
    /// </summary>
    public class FWheelEnumerator
    {
        /// <summary>
        /// The "VID_xxxx&amp;PID_xxxx" parts that mark an interface as one of ours.
        /// </summary>
        private static readonly string[] m_HardwareIds = new string[]
        {
            FWConstants.WHEEL_CSW_HW_ID,
            FWConstants.WHEEL_CSWV2_HW_ID,
            FWConstants.WHEEL_CSL_HW_ID,
            FWConstants.WHEEL_CSLE_HW_ID,
            FWConstants.WHEEL_CSR_HW_ID,
            FWConstants.WHEEL_PWX_HW_ID,
            FWConstants.WHEEL_CSP_HW_ID,
            FWConstants.LOADCELL_HW_ID
        };

        protected List<FWheel> m_WheelList = new List<FWheel>();

        public List<FWheel> WheelList
        {
            get
            {
                return m_WheelList;
            }
        }

        /// <summary>
        /// hWnd is not used: no device notification is registered, since nothing in the program
        /// handles one.
        /// </summary>
        public FWheelEnumerator(IntPtr hWnd)
        {
            foreach (string path in GetHidInterfacePaths())
            {
                string upperPath = path.ToUpperInvariant();
                string hardwareId = Array.Find(m_HardwareIds, id => upperPath.Contains(id));
                if (hardwareId == null)
                {
                    continue;
                }
                FWheel wheel = new FWheel();
                wheel.SymbolicLinkName = path;
                wheel.HardwareId = hardwareId;
                if (hardwareId == FWConstants.LOADCELL_HW_ID)
                {
                    wheel.WheelModel = FW_DEVICE_MODEL.LOADCELL_TESTER;
                }
                // 0xC0000000 is GENERIC_READ | GENERIC_WRITE, share mode 3 is read | write,
                // creation 3 is OPEN_EXISTING, and 0x40000000 is FILE_FLAG_OVERLAPPED.
                wheel.DeviceHandle = Win32.CreateFile(path, 3221225472u, 3u, IntPtr.Zero, 3u, 1073741824u, 0u);
                if (wheel.DeviceHandle.IsInvalid)
                {
                    continue;
                }
                IntPtr preparsedData;
                if (Win32.HidD_GetPreparsedData(wheel.DeviceHandle, out preparsedData))
                {
                    Win32.HIDP_CAPS caps;
                    Win32.HidP_GetCaps(preparsedData, out caps);
                    wheel.Capabilities = caps;
                    Win32.HidD_FreePreparsedData(preparsedData);
                }
                wheel.FileStreamDeviceData = new FileStream(wheel.DeviceHandle, FileAccess.Read, wheel.Capabilities.InputReportByteLength, true);
                wheel.InitWheel();
                m_WheelList.Add(wheel);
            }
        }

        /// <summary>
        /// The device paths of the present HID interfaces, taken from the multi-string that
        /// CM_Get_Device_Interface_List fills.
        /// </summary>
        private static string[] GetHidInterfacePaths()
        {
            Guid hidGuid;
            Win32.HidD_GetHidGuid(out hidGuid);
            uint length;
            if (Win32.CM_Get_Device_Interface_List_Size(out length, ref hidGuid, null, Win32.CM_GET_DEVICE_INTERFACE_LIST_PRESENT) != Win32.CR_SUCCESS || length <= 1)
            {
                return new string[0];
            }
            char[] buffer = new char[length];
            if (Win32.CM_Get_Device_Interface_List(ref hidGuid, null, buffer, length, Win32.CM_GET_DEVICE_INTERFACE_LIST_PRESENT) != Win32.CR_SUCCESS)
            {
                return new string[0];
            }
            return new string(buffer).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
