using System.Runtime.InteropServices;

namespace SOLSALIO
{
    /// <summary>
    /// Wheel base type as the driver stores it in the WheelType registry value.
    /// </summary>
    public enum FW_FILTER_USB_WHEELTYPE
    {
        UNINITIALIZED,
        PWC,
        PWGT3RS,
        PWC4,
        PWTS,
        PWGT2,
        PWGT3RSV2,
        CSRE,
        CSR,
        CSW,
        CSWV2,
        CSL,
        CSLE,
        UNKNOWN
    }

    /// <summary>
    /// Rim type as the driver stores it in the RimType registry value.
    /// </summary>
    public enum FW_FILTER_USB_RIMTYPE
    {
        UNINITIALIZED,
        UNKNOWN,
        CSRESTOCK,
        CSRERBMW,
        CSREFORM,
        CSWRBMW,
        CSWRFORM,
        CSWRPORSCHE,
        CSWRUH,
        CSWRUHX,
        CSWCSL,
        CSWRSTOCK
    }

    /// <summary>
    /// Device model that FWheel derives from the wheel and rim types.
    /// </summary>
    public enum FW_DEVICE_MODEL
    {
        UNINITIALIZED,
        PWC,
        PWGT3RS,
        CSR,
        CSW_NO_RIM,
        CSW_BMW,
        CSW_FORMULA,
        CSW_PORSCHE,
        CSW_UH,
        CSW_UHX,
        CSW_CSL_RP1X,
        LOADCELL_TESTER
    }

    /// <summary>
    /// Output buffer of IOCTL_FW_FILTER_USB_REGISTRY_HARDWARE_KEYNAME_GET: the kernel registry path
    /// of the wheel's settings key.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FW_FILTER_USB_IOCTLINFO_REGISTRY_HARDWARE_KEYNAME_GET
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string Name;
    }

    public delegate void DelegateGetDeviceState(Win32.DEVICE_STATE deviceState);

    public delegate void DelegateGetDeviceStateRaw(ref byte[] deviceStateRaw);

    public delegate void DelegateDeviceDown();
}
