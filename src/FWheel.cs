/*
 * Drives one force-feedback wheel reached through a device path. It opens a write handle, asks a
 * filter driver for the device's registry key, and reads and writes settings such as rotation, rim
 * type and pedal options under that key in HKEY_LOCAL_MACHINE. InitWheel must run first: it sets
 * the write handle that SendCommand needs and the key name that every registry method checks, and
 * those methods skip their registry work while the name is empty. Device commands are 8-byte
 * reports written to the handle, and the test methods send timed sequences of them. Each driver
 * request is wrapped in an acquire command and a release command sent over that same handle.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SOLSALIO
{
    /// <summary>
    /// Holds per-device state in fields that mirror values under the device's registry key. Most
    /// setters change only the field, while the Update methods also write the new value to the
    /// registry.
    /// </summary>
    public class FWheel : FWHid
    {
        /// <summary>
        /// Holds the default 14 bytes until RetrieveSettingsFromRegistry replaces them with the
        /// stored binary value. If that value is absent, GetValue returns null and this field
        /// becomes null.
        /// </summary>
        protected byte[] m_MouseSetting = new byte[14]
        {
            1, 1, 0, 128, 3, 32, 255, 0, 255, 0,
            24, 25, 255, 14
        };

        protected SafeFileHandle m_DeviceHandle;

        /// <summary>
        /// Opened by InitWheel and closed and nulled by WheelClose. While it is null, SendCommand
        /// returns false, so CDOAcquire fails and no driver request is sent.
        /// </summary>
        protected SafeFileHandle m_DeviceHandleWrite;

        protected FileStream m_fileStreamDeviceData;

        protected nint m_hDeviceNotificationHandle;

        protected string m_strSymbolicLinkName;

        protected string m_strHardwareId;

        protected FW_FILTER_USB_WHEELTYPE m_iWheelType;

        protected FW_FILTER_USB_RIMTYPE m_iRimType;

        protected FW_DEVICE_MODEL m_iWheelModel;

        /// <summary>
        /// Starts at 450 from the constructor and is overwritten by every registry read of the
        /// rotation value.
        /// </summary>
        protected uint m_nWheelRotation;

        /// <summary>
        /// Mirrors the registry values "CombinedPedals" and "ShifterPaddlesAs2GS" (next field).
        /// Both are read as uint and written back as int.
        /// </summary>
        protected uint m_CombinedPedals;

        protected uint m_MSS2TSP;

        /// <summary>
        /// Key path relative to HKEY_LOCAL_MACHINE, filled by GetHardwareKeyName. An empty string
        /// makes all registry reads and writes here return without touching the registry.
        /// </summary>
        protected string m_RegistryHardwareKeyName;

        protected string m_WheelName;

        /// <summary>
        /// The setter replaces the array in memory only. UpdateMouseSetting also persists it.
        /// </summary>
        public byte[] MouseSetting
        {
            get
            {
                return m_MouseSetting;
            }
            set
            {
                m_MouseSetting = value;
            }
        }

        /// <summary>
        /// The setter changes the cached value only. UpdateWheelRotation persists it, and
        /// SetWheelRotation persists it and reloads the driver.
        /// </summary>
        public uint nWheelRotation
        {
            get
            {
                return m_nWheelRotation;
            }
            set
            {
                m_nWheelRotation = value;
            }
        }

        public uint CombinedPedals
        {
            get
            {
                return m_CombinedPedals;
            }
            set
            {
                m_CombinedPedals = value;
            }
        }

        public uint MSS2TSP
        {
            get
            {
                return m_MSS2TSP;
            }
            set
            {
                m_MSS2TSP = value;
            }
        }

        public string SymbolicLinkName
        {
            get
            {
                return m_strSymbolicLinkName;
            }
            set
            {
                m_strSymbolicLinkName = value;
            }
        }

        public string HardwareId
        {
            get
            {
                return m_strHardwareId;
            }
            set
            {
                m_strHardwareId = value;
            }
        }

        public FW_FILTER_USB_WHEELTYPE WheelType
        {
            get
            {
                return m_iWheelType;
            }
            set
            {
                m_iWheelType = value;
            }
        }

        public FW_FILTER_USB_RIMTYPE RimType
        {
            get
            {
                return m_iRimType;
            }
            set
            {
                m_iRimType = value;
            }
        }

        public SafeFileHandle DeviceHandle
        {
            get
            {
                return m_DeviceHandle;
            }
            set
            {
                m_DeviceHandle = value;
            }
        }

        public FileStream FileStreamDeviceData
        {
            get
            {
                return m_fileStreamDeviceData;
            }
            set
            {
                m_fileStreamDeviceData = value;
            }
        }

        public nint DeviceNotificationHandle
        {
            get
            {
                return m_hDeviceNotificationHandle;
            }
            set
            {
                m_hDeviceNotificationHandle = value;
            }
        }

        public FW_DEVICE_MODEL WheelModel
        {
            get
            {
                return m_iWheelModel;
            }
            set
            {
                m_iWheelModel = value;
            }
        }

        /// <summary>
        /// Read-only view of the same field that nWheelRotation exposes.
        /// </summary>
        public uint WheelRotation => m_nWheelRotation;

        public string WheelName
        {
            get
            {
                return m_WheelName;
            }
            set
            {
                m_WheelName = value;
            }
        }

        /// <summary>
        /// Leaves the object unusable for device or registry work until SymbolicLinkName is set and
        /// InitWheel runs.
        /// </summary>
        public FWheel()
        {
            m_strSymbolicLinkName = string.Empty;
            m_strHardwareId = string.Empty;
            m_iWheelType = FW_FILTER_USB_WHEELTYPE.UNINITIALIZED;
            m_iWheelModel = FW_DEVICE_MODEL.UNINITIALIZED;
            m_RegistryHardwareKeyName = "";
            m_WheelName = "";
            m_iRimType = FW_FILTER_USB_RIMTYPE.UNINITIALIZED;
            m_nWheelRotation = 450u;
        }

        /// <summary>
        /// The write handle must be opened before GetHardwareKeyName, because its acquire command
        /// goes through that handle. GetHardwareKeyName must in turn precede
        /// RetrieveSettingsFromRegistry, which returns at once on an empty key name. For a
        /// LOADCELL_TESTER model both registry steps are skipped, so the key name stays empty and
        /// every registry method becomes a no-op.
        /// </summary>
        public void InitWheel()
        {
            Thread.Sleep(20);
            m_DeviceHandleWrite = Win32.CreateFile(m_strSymbolicLinkName, 3221225472u, 3u, IntPtr.Zero, 3u, 128u, 0u);
            if (m_iWheelModel != FW_DEVICE_MODEL.LOADCELL_TESTER)
            {
                GetHardwareKeyName();
                RetrieveSettingsFromRegistry();
            }
        }

        /// <summary>
        /// A second call does nothing because the field has already been nulled. After this,
        /// SendCommand returns false until InitWheel opens a new handle.
        /// </summary>
        public void WheelClose()
        {
            if (m_DeviceHandleWrite != null)
            {
                m_DeviceHandleWrite.Close();
                m_DeviceHandleWrite = null;
            }
        }

        /// <summary>
        /// Refreshes only the rotation. Convert.ToUInt32 turns a missing value into 0.
        /// </summary>
        public void ReloadRegistrySettings()
        {
            if (m_RegistryHardwareKeyName != "")
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(m_RegistryHardwareKeyName);
                m_nWheelRotation = Convert.ToUInt32(registryKey.GetValue(FWConstants.REG_VALUE_WHEEL_ROTATION));
            }
        }

        /// <summary>
        /// Reads six values from the device key and then derives m_WheelName, and for some types
        /// m_iWheelModel, from the wheel and rim types. For example, wheel type CSL with rim CSWRUH
        /// yields the name "CSL (Universal Hub)" and the model CSW_UH. Cases that set no model
        /// leave m_iWheelModel at its earlier value.
        /// </summary>
        private void RetrieveSettingsFromRegistry()
        {
            if (m_RegistryHardwareKeyName == "")
            {
                return;
            }
            using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(m_RegistryHardwareKeyName);
            // The enum casts unbox the stored object, so a missing rim or wheel type value throws
            // here. The Convert.ToUInt32 calls below turn a missing value into 0 instead.
            m_iRimType = (FW_FILTER_USB_RIMTYPE)registryKey.GetValue(FWConstants.REG_VALUE_RIM_TYPE);
            m_iWheelType = (FW_FILTER_USB_WHEELTYPE)registryKey.GetValue(FWConstants.REG_VALUE_WHEEL_TYPE);
            m_nWheelRotation = Convert.ToUInt32(registryKey.GetValue(FWConstants.REG_VALUE_WHEEL_ROTATION));
            m_CombinedPedals = Convert.ToUInt32(registryKey.GetValue("CombinedPedals"));
            m_MSS2TSP = Convert.ToUInt32(registryKey.GetValue("ShifterPaddlesAs2GS"));
            m_MouseSetting = (byte[])registryKey.GetValue("CSWRBMWMouseSettings");
            string rimName = "";
            // A wheel type not listed below leaves m_WheelName unchanged.
            switch (m_iWheelType)
            {
                case FW_FILTER_USB_WHEELTYPE.UNINITIALIZED:
                    m_WheelName = "UNINITIALIZED";
                    m_iWheelModel = FW_DEVICE_MODEL.UNINITIALIZED;
                    break;
                case FW_FILTER_USB_WHEELTYPE.PWC:
                    m_WheelName = "PWC";
                    m_iWheelModel = FW_DEVICE_MODEL.PWC;
                    break;
                case FW_FILTER_USB_WHEELTYPE.PWGT3RS:
                    m_WheelName = "PWGT3RS";
                    m_iWheelModel = FW_DEVICE_MODEL.PWGT3RS;
                    break;
                // These four cases, and CSRE and UNKNOWN below, set only the name and keep the
                // model from before.
                case FW_FILTER_USB_WHEELTYPE.PWC4:
                    m_WheelName = "PWC4";
                    break;
                case FW_FILTER_USB_WHEELTYPE.PWTS:
                    m_WheelName = "PWTS";
                    break;
                case FW_FILTER_USB_WHEELTYPE.PWGT2:
                    m_WheelName = "PWGT2";
                    break;
                case FW_FILTER_USB_WHEELTYPE.PWGT3RSV2:
                    m_WheelName = "PWGT3RSV2";
                    break;
                case FW_FILTER_USB_WHEELTYPE.CSRE:
                    switch (m_iRimType)
                    {
                        case FW_FILTER_USB_RIMTYPE.CSRESTOCK:
                            rimName = "Stock";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSRERBMW:
                            rimName = "BMW";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSREFORM:
                            rimName = "Formula";
                            break;
                    }
                    // A CSRE rim other than the three listed leaves rimName empty, which gives the
                    // name "CSRE()".
                    m_WheelName = "CSRE(" + rimName + ")";
                    break;
                case FW_FILTER_USB_WHEELTYPE.CSR:
                    m_WheelName = "CSR";
                    m_iWheelModel = FW_DEVICE_MODEL.CSR;
                    break;
                // The four base types share one rim-to-model mapping. The model comes from the rim
                // alone, and the wheel type only picks the name prefix.
                case FW_FILTER_USB_WHEELTYPE.CSW:
                case FW_FILTER_USB_WHEELTYPE.CSWV2:
                case FW_FILTER_USB_WHEELTYPE.CSL:
                case FW_FILTER_USB_WHEELTYPE.CSLE:
                    switch (m_iRimType)
                    {
                        case FW_FILTER_USB_RIMTYPE.UNINITIALIZED:
                        case FW_FILTER_USB_RIMTYPE.UNKNOWN:
                            m_iWheelModel = FW_DEVICE_MODEL.CSW_NO_RIM;
                            rimName = "?";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSWRBMW:
                            m_iWheelModel = FW_DEVICE_MODEL.CSW_BMW;
                            rimName = "BMW";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSWRFORM:
                            m_iWheelModel = FW_DEVICE_MODEL.CSW_FORMULA;
                            rimName = "Formula";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSWRPORSCHE:
                            m_iWheelModel = FW_DEVICE_MODEL.CSW_PORSCHE;
                            rimName = "Porsche";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSWRUH:
                            m_iWheelModel = FW_DEVICE_MODEL.CSW_UH;
                            rimName = "Universal Hub";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSWRUHX:
                            m_iWheelModel = FW_DEVICE_MODEL.CSW_UHX;
                            rimName = "Universal Hub XB1";
                            break;
                        case FW_FILTER_USB_RIMTYPE.CSWCSL:
                            m_iWheelModel = FW_DEVICE_MODEL.CSW_CSL_RP1X;
                            rimName = "CSL RP1X";
                            break;
                        // A stock rim gets a name but leaves m_iWheelModel unchanged, just as the
                        // default case does.
                        case FW_FILTER_USB_RIMTYPE.CSWRSTOCK:
                            rimName = "Stock";
                            break;
                        default:
                            rimName = "No Rim";
                            break;
                    }
                    // The chain covers exactly the four case labels above, so one branch always
                    // assigns the name.
                    if (m_iWheelType == FW_FILTER_USB_WHEELTYPE.CSW)
                    {
                        m_WheelName = "CSW (" + rimName + ")";
                    }
                    else if (m_iWheelType == FW_FILTER_USB_WHEELTYPE.CSWV2)
                    {
                        m_WheelName = "CSWV2 (" + rimName + ")";
                    }
                    else if (m_iWheelType == FW_FILTER_USB_WHEELTYPE.CSL)
                    {
                        m_WheelName = "CSL (" + rimName + ")";
                    }
                    else if (m_iWheelType == FW_FILTER_USB_WHEELTYPE.CSLE)
                    {
                        m_WheelName = "CSLE (" + rimName + ")";
                    }
                    break;
                case FW_FILTER_USB_WHEELTYPE.UNKNOWN:
                    m_WheelName = "UNKNOWN";
                    break;
            }
        }

        /// <summary>
        /// The field changes even when the key name is empty and nothing is written. A value above
        /// int.MaxValue makes Convert.ToInt32 throw after the field has already changed. The driver
        /// is not told to reload.
        /// </summary>
        public bool UpdateCombinedPedals(uint val)
        {
            m_CombinedPedals = val;
            RegistrySettingsSet("CombinedPedals", Convert.ToInt32(val));
            return true;
        }

        /// <summary>
        /// Same pattern as UpdateCombinedPedals, stored under "ShifterPaddlesAs2GS".
        /// </summary>
        public bool UpdateMSS2TSP(uint val)
        {
            m_MSS2TSP = val;
            RegistrySettingsSet("ShifterPaddlesAs2GS", Convert.ToInt32(val));
            return true;
        }

        /// <summary>
        /// Sends 20 rounds of five on/off pulse pairs. The sleeps in each round add up to 240 ms,
        /// so the calling thread blocks for roughly 4.8 seconds before the closing command.
        /// </summary>
        public void WheelFFBTest()
        {
            for (int i = 0; i < 20; i++)
            {
                SendCommand(0, 1, 8, byte.MaxValue, byte.MaxValue, 0, 0, 1);
                Thread.Sleep(15);
                SendCommand(0, 1, 8, 0, 0, 0, 0, 1);
                Thread.Sleep(30);
                SendCommand(0, 1, 8, byte.MaxValue, byte.MaxValue, 0, 0, 1);
                Thread.Sleep(15);
                SendCommand(0, 1, 8, 0, 0, 0, 0, 1);
                Thread.Sleep(30);
                SendCommand(0, 1, 8, byte.MaxValue, byte.MaxValue, 0, 0, 1);
                Thread.Sleep(30);
                SendCommand(0, 1, 8, 0, 0, 0, 0, 1);
                Thread.Sleep(15);
                SendCommand(0, 1, 8, byte.MaxValue, byte.MaxValue, 0, 0, 1);
                Thread.Sleep(30);
                SendCommand(0, 1, 8, 0, 0, 0, 0, 1);
                Thread.Sleep(15);
                SendCommand(0, 1, 8, byte.MaxValue, byte.MaxValue, 0, 0, 1);
                Thread.Sleep(30);
                SendCommand(0, 1, 8, 0, 0, 0, 0, 1);
                Thread.Sleep(30);
            }
            SendCommand(0, 3, 8, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Opens the driver's control device separately from the wheel handle and issues the reload
        /// request with no input or output buffer. The request is sent only if the acquire command
        /// could be written, so before InitWheel or after WheelClose this returns false. The
        /// control handle is closed on both paths.
        /// </summary>
        private bool ControlDeviceRegistryReload()
        {
            bool result = false;
            SafeFileHandle deviceHandle = Win32.CreateFile("\\\\.\\FWFilterUsb", 3221225472u, 0u, IntPtr.Zero, 3u, 128u, 0u);
            if (CDOAcquire())
            {
                uint bytesReturned = 0u;
                result = Win32.DeviceIoControl(deviceHandle, FWConstants.IOCTL_FW_FILTER_USB_REGISTRY_SETTINGS_RELOAD, IntPtr.Zero, 0u, IntPtr.Zero, 0u, ref bytesReturned, IntPtr.Zero);
                // The release result is ignored, and the method returns the DeviceIoControl
                // result.
                CDORelease();
            }
            deviceHandle.Close();
            return result;
        }

        /// <summary>
        /// Allocates an unmanaged buffer the size of the reply structure and copies a default
        /// instance into it. The driver fills the buffer, and the reply is marshalled back. On
        /// failure, or when the acquire command cannot be written, the key name stays empty and the
        /// registry methods skip their work.
        /// </summary>
        private bool GetHardwareKeyName()
        {
            bool result = false;
            SafeFileHandle deviceHandle = Win32.CreateFile("\\\\.\\FWFilterUsb", 3221225472u, 0u, IntPtr.Zero, 3u, 128u, 0u);
            if (CDOAcquire())
            {
                FW_FILTER_USB_IOCTLINFO_REGISTRY_HARDWARE_KEYNAME_GET keyNameInfo = default(FW_FILTER_USB_IOCTLINFO_REGISTRY_HARDWARE_KEYNAME_GET);
                nint outBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(keyNameInfo));
                Marshal.StructureToPtr(keyNameInfo, outBuffer, fDeleteOld: true);
                uint bytesReturned = 0u;
                result = Win32.DeviceIoControl(deviceHandle, FWConstants.IOCTL_FW_FILTER_USB_REGISTRY_HARDWARE_KEYNAME_GET, IntPtr.Zero, 0u, outBuffer, (uint)Marshal.SizeOf(keyNameInfo), ref bytesReturned, IntPtr.Zero);
                if (result)
                {
                    // Strips the HKEY_LOCAL_MACHINE prefix so the rest can be passed to
                    // Registry.LocalMachine. If Name is that prefix followed by a path, the field
                    // becomes just the path. A Name shorter than the prefix makes Substring throw.
                    m_RegistryHardwareKeyName = ((FW_FILTER_USB_IOCTLINFO_REGISTRY_HARDWARE_KEYNAME_GET)Marshal.PtrToStructure(outBuffer, typeof(FW_FILTER_USB_IOCTLINFO_REGISTRY_HARDWARE_KEYNAME_GET))).Name.Substring(FWConstants.REG_KEY_LOCAL_MACHINE.Length);
                }
                CDORelease();
                Marshal.FreeHGlobal(outBuffer);
            }
            deviceHandle.Close();
            return result;
        }

        /// <summary>
        /// Acquire and release are both 8-byte reports: acquire is a zero followed by seven 255
        /// bytes, and release is all zeros. Each returns whether the write succeeded.
        /// </summary>
        private bool CDOAcquire()
        {
            return SendCommand(0, byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
        }

        private bool CDORelease()
        {
            return SendCommand(0, 0, 0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Copies the eight bytes into a fresh unmanaged buffer and writes them in one synchronous
        /// WriteFile call, since no OVERLAPPED structure is passed. The buffer is freed whether or
        /// not the write succeeds.
        /// </summary>
        public bool SendCommand(byte Byte1, byte Byte2, byte Byte3, byte Byte4, byte Byte5, byte Byte6, byte Byte7, byte Byte8)
        {
            if (m_DeviceHandleWrite == null)
            {
                return false;
            }
            uint lpNumberOfBytesWritten = 0u;
            int commandLength = 8;
            nint buffer = Marshal.AllocHGlobal(commandLength);
            Marshal.WriteByte(buffer, 0, Byte1);
            Marshal.WriteByte(buffer, 1, Byte2);
            Marshal.WriteByte(buffer, 2, Byte3);
            Marshal.WriteByte(buffer, 3, Byte4);
            Marshal.WriteByte(buffer, 4, Byte5);
            Marshal.WriteByte(buffer, 5, Byte6);
            Marshal.WriteByte(buffer, 6, Byte7);
            Marshal.WriteByte(buffer, 7, Byte8);
            bool result = Win32.WriteFile(m_DeviceHandleWrite, buffer, (uint)commandLength, ref lpNumberOfBytesWritten, IntPtr.Zero);
            Marshal.FreeHGlobal(buffer);
            return result;
        }

        /// <summary>
        /// Writes six values and returns true even when the key name is empty and nothing is
        /// stored. The bools are stored as 1 or 0. No fields change and the driver is not asked to
        /// reload.
        /// </summary>
        public bool UpdateFFBSettings(bool bEnable, int iOverallStrength, int iDamperStrength, int iSpringStrength, int iConstantStrength, bool AllowGames)
        {
            RegistrySettingsSet(FWConstants.REG_VALUE_ENABLE_FFB, Convert.ToInt32(bEnable));
            RegistrySettingsSet(FWConstants.REG_VALUE_OVERALL_STRENGTH, iOverallStrength);
            RegistrySettingsSet(FWConstants.REG_VALUE_DAMPER_STRENGTH, iDamperStrength);
            RegistrySettingsSet(FWConstants.REG_VALUE_SPRING_STRENGTH, iSpringStrength);
            RegistrySettingsSet(FWConstants.REG_VALUE_CONSTANT_STRENGTH, iConstantStrength);
            RegistrySettingsSet(FWConstants.REG_VALUE_ALLOW_GAMES, Convert.ToInt32(AllowGames));
            return true;
        }

        /// <summary>
        /// Updates the cached rotation and the registry but does not signal the driver.
        /// SetWheelRotation does the opposite: it signals the driver but leaves the cached field
        /// alone.
        /// </summary>
        public bool UpdateWheelRotation(uint RotationVal)
        {
            m_nWheelRotation = RotationVal;
            RegistrySettingsSet(FWConstants.REG_VALUE_WHEEL_ROTATION, Convert.ToInt32(RotationVal));
            return true;
        }

        /// <summary>
        /// Passing an int makes SetValue store a DWORD value.
        /// </summary>
        private void RegistrySettingsSet(string sValueName, int iValue)
        {
            if (m_RegistryHardwareKeyName != "")
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(m_RegistryHardwareKeyName, writable: true);
                registryKey.SetValue(sValueName, iValue);
            }
        }

        /// <summary>
        /// After writing, this asks the driver to re-read its settings. m_nWheelRotation is not
        /// updated, so WheelRotation shows the old value until ReloadRegistrySettings runs.
        /// </summary>
        public void SetWheelRotation(int iValue)
        {
            if (m_RegistryHardwareKeyName != "")
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(m_RegistryHardwareKeyName, writable: true);
                registryKey.SetValue(FWConstants.REG_VALUE_WHEEL_ROTATION, iValue);
                ControlDeviceRegistryReload();
            }
        }

        /// <summary>
        /// Treats the LEDs as a 9-bit mask split over two bytes, with bit 8 in the high byte.
        /// Filling starts at bit 8: the first step sends high 1 and low 0, and the ninth step
        /// reaches 0x1FF (high 1, low 255).
        /// </summary>
        public void WheelRevLedTest()
        {
            int ledCount = 9;
            ushort ledMask = 0;
            for (int led = ledCount - 1; led >= 0; led--)
            {
                ushort ledBit = (ushort)(1 << led);
                ledMask |= ledBit;
                byte lowByte = (byte)(ledMask & 0xFF);
                byte highByte = (byte)(ledMask >> 8);
                SendCommand(0, 248, 9, 8, highByte, lowByte, 0, 0);
                Thread.Sleep(50);
            }
            // The blink sends 255, 255 but leaves ledMask alone, so the clearing loop below starts
            // from 0x1FF.
            for (int i = 0; i < 3; i++)
            {
                SendCommand(0, 248, 9, 8, byte.MaxValue, byte.MaxValue, 0, 0);
                Thread.Sleep(150);
                SendCommand(0, 248, 9, 8, 0, 0, 0, 0);
                Thread.Sleep(150);
                SendCommand(0, 248, 9, 8, byte.MaxValue, byte.MaxValue, 0, 0);
                Thread.Sleep(150);
            }
            Thread.Sleep(200);
            // Clears the mask from bit 0 upward. The first step sends 0x1FE (high 1, low 254), and
            // the last sends 0.
            for (int j = 0; j < ledCount; j++)
            {
                ushort ledBit = (ushort)(1 << j);
                ledMask = (ushort)(ledMask & ~ledBit);
                byte lowByte = (byte)(ledMask & 0xFF);
                byte highByte = (byte)(ledMask >> 8);
                SendCommand(0, 248, 9, 8, highByte, lowByte, 0, 0);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Shows four fixed masks for one second each and then clears them. As 9-bit masks these
        /// are 0x1C0, bit 3, bit 0, and all nine bits.
        /// </summary>
        public void WheelRp1xLedTest()
        {
            SendCommand(0, 248, 9, 8, 1, 192, 0, 0);
            Thread.Sleep(1000);
            SendCommand(0, 248, 9, 8, 0, 8, 0, 0);
            Thread.Sleep(1000);
            SendCommand(0, 248, 9, 8, 0, 1, 0, 0);
            Thread.Sleep(1000);
            SendCommand(0, 248, 9, 8, 1, byte.MaxValue, 0, 0);
            Thread.Sleep(1000);
            SendCommand(0, 248, 9, 8, 0, 0, 0, 0);
        }

        /// <summary>
        /// The two commands differ only in the last byte, so the effect runs for about one second.
        /// </summary>
        public void WheelVibrationTest()
        {
            SendCommand(0, 248, 9, 1, 3, byte.MaxValue, byte.MaxValue, 1);
            Thread.Sleep(1000);
            SendCommand(0, 248, 9, 1, 3, byte.MaxValue, byte.MaxValue, 0);
        }

        /// <summary>
        /// Sends seven three-byte value combinations. Each goes to indexes 0 to 3 with 2 ms between
        /// writes and a 400 ms pause after each set, about 2.9 seconds in all.
        /// </summary>
        public void WheelBaseCswLedTest()
        {
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, 0, byte.MaxValue, 0);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, 0, 0, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, byte.MaxValue, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, 0, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, byte.MaxValue, 0);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, 0, byte.MaxValue, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, 0, 0);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
        }

        /// <summary>
        /// Forces the first byte to 0 and discards whether the write succeeded.
        /// </summary>
        public void CustomFfbSendCommand(byte Byte2, byte Byte3, byte Byte4, byte Byte5, byte Byte6, byte Byte7, byte Byte8)
        {
            SendCommand(0, Byte2, Byte3, Byte4, Byte5, Byte6, Byte7, Byte8);
        }

        /// <summary>
        /// Clears all three bytes, then fills them one at a time from the top bit down. Each byte
        /// runs 128, 192, 224 and so on to 255, while the bytes already filled are held at 255. It
        /// then blinks all three bytes three times.
        /// </summary>
        public void Wheel7SegmentDisplayTest()
        {
            SendCommand(0, 248, 9, 1, 2, 0, 0, 0);
            int segments = 0;
            for (int bit = 7; bit >= 0; bit--)
            {
                // Powers of two up to 128 are exact in double, so the cast adds exactly one bit
                // each step.
                segments += (int)Math.Pow(2.0, bit);
                Thread.Sleep(78);
                SendCommand(0, 248, 9, 1, 2, (byte)segments, 0, 0);
            }
            segments = 0;
            for (int bit = 7; bit >= 0; bit--)
            {
                segments += (int)Math.Pow(2.0, bit);
                Thread.Sleep(78);
                SendCommand(0, 248, 9, 1, 2, byte.MaxValue, (byte)segments, 0);
            }
            segments = 0;
            for (int bit = 7; bit >= 0; bit--)
            {
                segments += (int)Math.Pow(2.0, bit);
                Thread.Sleep(78);
                SendCommand(0, 248, 9, 1, 2, byte.MaxValue, byte.MaxValue, (byte)segments);
            }
            for (int i = 0; i < 3; i++)
            {
                SendCommand(0, 248, 9, 1, 2, byte.MaxValue, byte.MaxValue, byte.MaxValue);
                Thread.Sleep(110);
                SendCommand(0, 248, 9, 1, 2, 0, 0, 0);
                Thread.Sleep(110);
                SendCommand(0, 248, 9, 1, 2, byte.MaxValue, byte.MaxValue, byte.MaxValue);
                Thread.Sleep(110);
            }
            // Empties the bytes in reverse order, last byte first. Pow(2, bit) - 1 gives 127, 63
            // and so on down to 0, removing one high bit per step.
            for (int bit = 7; bit >= 0; bit--)
            {
                Thread.Sleep(78);
                segments = (int)Math.Pow(2.0, bit) - 1;
                SendCommand(0, 248, 9, 1, 2, byte.MaxValue, byte.MaxValue, (byte)segments);
            }
            for (int bit = 7; bit >= 0; bit--)
            {
                Thread.Sleep(78);
                segments = (int)Math.Pow(2.0, bit) - 1;
                SendCommand(0, 248, 9, 1, 2, byte.MaxValue, (byte)segments, 0);
            }
            for (int bit = 7; bit >= 0; bit--)
            {
                Thread.Sleep(78);
                segments = (int)Math.Pow(2.0, bit) - 1;
                SendCommand(0, 248, 9, 1, 2, (byte)segments, 0, 0);
            }
        }

        /// <summary>
        /// When the stored rim type differs from the cached one, this re-reads all settings, so the
        /// name and model follow the new rim, and returns true. Any exception, such as a missing
        /// key or value, resets the cached rim to UNINITIALIZED. The next successful read of any
        /// other rim type then counts as a change.
        /// </summary>
        public bool CheckRimTypeChangeAndUpdate()
        {
            if (m_RegistryHardwareKeyName == "")
            {
                return false;
            }
            try
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(m_RegistryHardwareKeyName);
                FW_FILTER_USB_RIMTYPE rimType = (FW_FILTER_USB_RIMTYPE)registryKey.GetValue(FWConstants.REG_VALUE_RIM_TYPE);
                if (m_iRimType != rimType)
                {
                    RetrieveSettingsFromRegistry();
                    m_iRimType = rimType;
                    return true;
                }
            }
            catch (Exception)
            {
                m_iRimType = FW_FILTER_USB_RIMTYPE.UNINITIALIZED;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Compares without updating anything, so repeated calls keep returning true until GetParaM
        /// or CheckRimTypeChangeAndUpdate reads the new rim type.
        /// </summary>
        public bool CheckRimTypeChange()
        {
            if (m_RegistryHardwareKeyName == "")
            {
                return false;
            }
            try
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(m_RegistryHardwareKeyName);
                FW_FILTER_USB_RIMTYPE rimType = (FW_FILTER_USB_RIMTYPE)registryKey.GetValue(FWConstants.REG_VALUE_RIM_TYPE);
                if (m_iRimType != rimType)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                m_iRimType = FW_FILTER_USB_RIMTYPE.UNINITIALIZED;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Public entry to the full registry read. It does nothing before InitWheel has found the
        /// key name, and it throws if the type values are missing.
        /// </summary>
        public void GetParaM()
        {
            RetrieveSettingsFromRegistry();
        }

        /// <summary>
        /// Passing a byte array makes SetValue store a binary value.
        /// </summary>
        private void RegistrySettingsSetObjVal(string sValueName, object iValue)
        {
            if (m_RegistryHardwareKeyName != "")
            {
                using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(m_RegistryHardwareKeyName, writable: true);
                registryKey.SetValue(sValueName, iValue);
            }
        }

        /// <summary>
        /// Keeps the caller's array itself, so later changes the caller makes to that array show
        /// through MouseSetting. The persisted copy is not updated by such changes.
        /// </summary>
        public bool UpdateMouseSetting(byte[] val)
        {
            m_MouseSetting = val;
            RegistrySettingsSetObjVal("CSWRBMWMouseSettings", val);
            return true;
        }

        public void DeviceReload()
        {
            ControlDeviceRegistryReload();
        }

        /// <summary>
        /// Sends the same sequence and timing as WheelBaseCswLedTest.
        /// </summary>
        public void WheelBaseGswLedTest()
        {
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, 0, byte.MaxValue, 0);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, 0, 0, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, byte.MaxValue, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, 0, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, byte.MaxValue, 0);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, 0, byte.MaxValue, byte.MaxValue);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
            for (int i = 0; i < 4; i++)
            {
                SendCommand(0, 248, 9, 17, (byte)i, byte.MaxValue, 0, 0);
                Thread.Sleep(2);
            }
            Thread.Sleep(400);
        }

        /// <summary>
        /// This and the single-command methods below send one report and discard the write result,
        /// so a closed handle goes unnoticed.
        /// </summary>
        public void WheelCenterCalibration()
        {
            SendCommand(0, 249, 5, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Begin and Next differ only in the sixth byte, 1 versus 2.
        /// </summary>
        public void HShifterCalibrationBegin()
        {
            SendCommand(0, 248, 9, 1, 25, 1, 0, 0);
        }

        public void HShifterCalibrationNext()
        {
            SendCommand(0, 248, 9, 1, 25, 2, 0, 0);
        }

        public void PedalsToCommon()
        {
            SendCommand(248, 9, 1, 6, 1, 0, 0, 0);
        }

        public void CommonToPedals()
        {
            SendCommand(0, 248, 9, 1, 6, 0, 0, 0);
        }
    }
}
