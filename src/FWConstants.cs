/*
 * Holds the fixed values the rest of the program shares: button limits, USB hardware ID strings
 * and their packed integer forms, registry value names, I/O control codes and two UI colors. Most
 * are compile-time constants, while the control codes and colors are static fields because a
 * method call produces them.
 */
using System.Windows.Media;

namespace SOLSALIO
{
    public static class FWConstants
    {
        /// <summary>
        /// Default force feedback strength, applied when no stored setting is used.
        /// </summary>
        public const int SETTINGS_DEFAULT_FFB_STRENGTH = 100;

        /// <summary>
        /// Upper bound on buttons a device state holds; the input reader sizes its device state
        /// buffer with it.
        /// </summary>
        public const ushort MAX_BUTTON = 128;
        public const ushort MAX_BUTTONSPW = 12;
        public const ushort MAX_BUTTONSCSR_OLD = 14;
        public const ushort MAX_BUTTONSCSR = 13;
        public const ushort MAX_BUTTONSCSRE = 13;
        public const ushort MAX_BUTTONSCSREADVANCERIM = 15;

        public const ushort MAX_BUTTONSCSW = 15;

        /// <summary>
        /// Hardware ID strings in the "VID_xxxx&amp;PID_xxxx" form that Windows uses in device
        /// instance paths, matched against device IDs as text.
        /// </summary>
        public const string WHEEL_CSW_HW_ID = @"VID_0EB7&PID_038E";
        public const string WHEEL_CSWV2_HW_ID = @"VID_0EB7&PID_0001";
        public const string WHEEL_CSL_HW_ID = @"VID_0EB7&PID_0002";
        public const string WHEEL_CSLE_HW_ID = @"VID_0EB7&PID_0E03";
        public const string WHEEL_CSR_HW_ID = @"VID_0EB7&PID_0011";
        public const string WHEEL_PWX_HW_ID = @"VID_0EB7&PID_0197";
        public const string WHEEL_CSP_HW_ID = @"VID_0EB7&PID_1839";
        public const string CSUSB_HB_HW_ID = @"VID_0EB7&PID_1A93";
        public const string CSUSB_GS_HW_ID = @"VID_0EB7&PID_1A92";
        /// <summary>
        /// Same string as WHEEL_CSP_HW_ID, so a match by value cannot tell the two apart.
        /// </summary>
        public const string CSP_HW_ID = @"VID_0EB7&PID_1839";
        public const string CSPV3_HW_ID = @"VID_0EB7&PID_183B";
        public const string LOADCELL_HW_ID = @"VID_0EB7&PID_26AF";

        /// <summary>
        /// Each packed value puts the product ID in the high 16 bits and the vendor ID in the low
        /// 16 bits of the matching string; for CSR, PID 0x0011 &lt;&lt; 16 | VID 0x0EB7 gives
        /// 0x110EB7.
        /// </summary>
        public const int WHEEL_CSR_VID_PID = 0x110EB7;
        public const int WHEEL_CSW_VID_PID = 0x38E0EB7;
        public const int WHEEL_CSWV2_VID_PID = 0x10EB7;
        public const int WHEEL_CSL_VID_PID = 0x20EB7;
        public const int WHEEL_CSLE_VID_PID = 0xE030EB7;
        public const int WHEEL_PW_VID_PID = 0x1970EB7;
        public const int WHEEL_CSP_VID_PID = 0x18390EB7;

        public const int CSUSB_HB_VID_PID = 0x1A930EB7;
        public const int CSUSB_GS_VID_PID = 0x1A920EB7;
        public const int CSP_VID_PID = 0x18390EB7;
        public const int CSPV3_VID_PID = 0x183B0EB7;

        public const uint IOCTL_INDEX = 2048;
        /// <summary>
        /// Native registry path prefix for the local machine hive, in the form kernel-mode code
        /// uses rather than the HKEY_LOCAL_MACHINE name.
        /// </summary>
        public const string REG_KEY_LOCAL_MACHINE = @"\REGISTRY\MACHINE\";

        /// <summary>
        /// Value names read from or written to the device's registry key.
        /// </summary>
        public const string REG_VALUE_WHEEL_TYPE = @"WheelType";
        public const string REG_VALUE_RIM_TYPE = @"RimType";
        public const string REG_VALUE_DAMPER_STRENGTH = @"DampeningStrength";
        public const string REG_VALUE_OVERALL_STRENGTH = @"OverallStrength";
        public const string REG_VALUE_SPRING_STRENGTH = "SpringStrength";
        public const string REG_VALUE_CONSTANT_STRENGTH = "ConstantStrength";
        public const string REG_VALUE_ENABLE_FFB = "EnableFFB";
        public const string REG_VALUE_ALLOW_GAMES = "AllowGamesToModifyFFB";
        public const string REG_VALUE_WHEEL_ROTATION = "WheelRotation";

        /// <summary>
        /// Static rather than const because FWUtil.CTL_CODE runs at type initialization, and a
        /// const needs a compile-time value.
        /// </summary>
        public static uint IOCTL_SIOCTL_METHOD_BUFFERED = FWUtil.CTL_CODE(40000u, 2306u, 0u, 0u);
        public static uint IOCTL_FW_FILTER_USB_REGISTRY_HARDWARE_KEYNAME_GET = FWUtil.CTL_CODE(34u, 2058u, 0u, 1u);
        public static uint IOCTL_FW_FILTER_USB_REGISTRY_SETTINGS_RELOAD = FWUtil.CTL_CODE(34u, 2059u, 0u, 1u);

        /// <summary>
        /// Fully opaque black and white; Color is a struct built by a method call, so it cannot be
        /// a const.
        /// </summary>
        public static Color ColorFocused = Color.FromRgb(0, 0, 0);
        public static Color ColorUnfocused = Color.FromRgb(255, 255, 255);
    }
}
