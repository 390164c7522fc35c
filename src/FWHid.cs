using Microsoft.Win32.SafeHandles;
using System;

namespace SOLSALIO
{
    /// <summary>
    /// HID side of a wheel: its capabilities and the parsing of an input report into pressed
    /// buttons.
    /// </summary>
    public class FWHid
    {
        protected Win32.HIDP_CAPS m_Capabilities;

        public Win32.HIDP_CAPS Capabilities
        {
            get
            {
                return m_Capabilities;
            }
            set
            {
                m_Capabilities = value;
            }
        }

        /// <summary>
        /// Sets Buttons[usage - 1] for each button (usage page 0x09) pressed in the report and
        /// clears the rest. Returns false, leaving the state as it was, when the preparsed data
        /// can't be had or the report can't be parsed.
        /// </summary>
        public bool GetDeviceState(SafeFileHandle hDevice, byte[] report, ref Win32.DEVICE_STATE state)
        {
            IntPtr preparsedData;
            if (!Win32.HidD_GetPreparsedData(hDevice, out preparsedData))
            {
                return false;
            }
            ushort[] usages = new ushort[state.Buttons.Length];
            uint usageLength = (uint)usages.Length;
            int status = Win32.HidP_GetUsages(Win32.HidP_Input, 0x09, 0, usages, ref usageLength, preparsedData, report, (uint)report.Length);
            Win32.HidD_FreePreparsedData(preparsedData);
            if (status != Win32.HIDP_STATUS_SUCCESS)
            {
                return false;
            }
            Array.Clear(state.Buttons, 0, state.Buttons.Length);
            for (int i = 0; i < usageLength; i++)
            {
                if (usages[i] >= 1 && usages[i] <= state.Buttons.Length)
                {
                    state.Buttons[usages[i] - 1] = true;
                }
            }
            return true;
        }
    }
}
