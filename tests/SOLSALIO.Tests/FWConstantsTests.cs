/*
 * Checks that each packed VID/PID integer agrees with the hex digits of its hardware ID string.
 * One fact walks pairs of ID and packed value, parses both numbers at fixed offsets and rebuilds
 * the packed form; a mismatch fails with the ID as its message.
 */
using System.Globalization;
using Xunit;

namespace SOLSALIO.Tests
{
    public class FWConstantsTests
    {
        /// <summary>
        /// Each packed VID/PID value is (PID &lt;&lt; 16) | VID of the hardware ID it stands for.
        /// </summary>
        [Fact]
        public void PackedValuesMatchTheirHardwareIds()
        {
            (string, int)[] pairs =
            {
                (FWConstants.WHEEL_CSR_HW_ID, FWConstants.WHEEL_CSR_VID_PID),
                (FWConstants.WHEEL_CSW_HW_ID, FWConstants.WHEEL_CSW_VID_PID),
                (FWConstants.WHEEL_CSWV2_HW_ID, FWConstants.WHEEL_CSWV2_VID_PID),
                (FWConstants.WHEEL_CSL_HW_ID, FWConstants.WHEEL_CSL_VID_PID),
                (FWConstants.WHEEL_CSLE_HW_ID, FWConstants.WHEEL_CSLE_VID_PID),
                (FWConstants.WHEEL_PWX_HW_ID, FWConstants.WHEEL_PW_VID_PID),
                (FWConstants.WHEEL_CSP_HW_ID, FWConstants.WHEEL_CSP_VID_PID),
                (FWConstants.CSUSB_HB_HW_ID, FWConstants.CSUSB_HB_VID_PID),
                (FWConstants.CSUSB_GS_HW_ID, FWConstants.CSUSB_GS_VID_PID),
                (FWConstants.CSP_HW_ID, FWConstants.CSP_VID_PID),
                (FWConstants.CSPV3_HW_ID, FWConstants.CSPV3_VID_PID)
            };
            foreach ((string hardwareId, int packed) in pairs)
            {
                // "VID_xxxx&PID_xxxx"
                int vid = int.Parse(hardwareId.Substring(4, 4), NumberStyles.HexNumber);
                // "VID_" takes 4 characters, then 4 hex digits, then "&PID_" takes 5 more, so the
                // PID starts at 13.
                int pid = int.Parse(hardwareId.Substring(13, 4), NumberStyles.HexNumber);
                // For example, VID 0x1234 and PID 0x0005 pack to 0x00051234.
                Assert.True(((pid << 16) | vid) == packed, hardwareId);
            }
        }
    }
}
