/*
 * Reads input reports from a wheel with asynchronous reads on its device file stream, and hands
 * each report to listeners, either raw or decoded into a device state. The constructor starts the
 * first read, and the completion callback starts the next one only for some wheel types. CleanUp
 * clears the shared wheel reference, which makes any read still in flight stop at its next check,
 * and a failed read raises deviceDisconnected.
 */
using System;
using System.IO;

namespace SOLSALIO
{
    internal class FWGetDeviceState
    {
        /// <summary>
        /// One buffer, sized for MAX_BUTTON buttons, reused for every report and filled by
        /// reference in GetDeviceState.
        /// </summary>
        private Win32.DEVICE_STATE m_deviceState = new Win32.DEVICE_STATE(FWConstants.MAX_BUTTON);

        private FWheel m_FWheel;
        /// <summary>
        /// True sends raw report bytes through recvDataRaw, and false decodes them and raises
        /// recvData.
        /// </summary>
        private bool m_bRawInput;

        public event DelegateGetDeviceState recvData;
        public event DelegateGetDeviceStateRaw recvDataRaw;
        public event DelegateDeviceDown deviceDisconnected;

        public FWGetDeviceState(FWheel fw, bool bRawInput)
        {
            m_FWheel = fw;
            m_bRawInput = bRawInput;
            // Reading starts as soon as the object exists.
            ReadInputFromDevice();
        }

        public void CleanUp()
        {
            m_FWheel = null;
        }

        public bool ReadInputFromDevice()
        {
            // A local copy, so that a CleanUp on another thread can't null it between uses.
            FWheel fw = m_FWheel;
            if (fw == null)
                return false;
            // The buffer must hold one full input report; a length of zero or less means nothing
            // can be read.
            int inputReportLength = fw.Capabilities.InputReportByteLength;
            if (inputReportLength <= 0)
                return false;

            byte[] inBuffer = new byte[inputReportLength];

            bool bret = false;
            if (fw.FileStreamDeviceData.CanRead)
            {
                try
                {
                    // non-blocking, overlap read.
                    fw.FileStreamDeviceData.BeginRead(inBuffer, 0, inBuffer.Length, GetInputReportData, inBuffer);
                    // True only means the read was started, not that data has arrived.
                    bret = true;
                }
                catch (IOException)
                {
                    // A failed start returns false with no retry, so the read chain stops.
                    bret = false;
                }
            }
            else
            {
                return false;
            }
            return bret;
        }

        private void GetInputReportData(IAsyncResult ar)
        {
            byte[] inBuffer = null;
            try
            {
                if (m_FWheel == null)
                    return;

                // AsyncState is the same array passed to BeginRead, now filled by the read.
                inBuffer = (byte[])ar.AsyncState;
                // end asynchronous read
                m_FWheel.FileStreamDeviceData.EndRead(ar);

                if (ar.IsCompleted)
                {
                    if (m_bRawInput)
                    {
                        recvDataRaw(ref inBuffer);
                    }
                    else
                    {
                        // When decoding returns false, the report is dropped without raising an
                        // event.
                        if (m_FWheel.GetDeviceState(m_FWheel.DeviceHandle, inBuffer, ref m_deviceState))
                        {
                            if (recvData != null)
                            {
                                recvData(m_deviceState);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The read of a removed device fails here: tell the listeners and stop reading.
                if (deviceDisconnected != null)
                {
                    deviceDisconnected();
                }
                return;
            }
            catch (Exception)
            {
            }
            inBuffer = null;

            // Checked again because CleanUp may run while the callback is in progress. Other
            // exceptions above are swallowed so that the re-arm below still runs.
            FWheel fw = m_FWheel;
            if (fw == null)
                return;
            // Only CSW, CSWV2 and CSLE wheels get a new read here; for any other type, reading
            // ends after this report until ReadInputFromDevice is called again.
            if (fw.WheelType == FW_FILTER_USB_WHEELTYPE.CSW ||
                fw.WheelType == FW_FILTER_USB_WHEELTYPE.CSWV2 ||
                fw.WheelType == FW_FILTER_USB_WHEELTYPE.CSLE)
            {
                // The result is ignored, so if the next read cannot start, reading simply stops.
                ReadInputFromDevice();
            }
        }
    }
}
