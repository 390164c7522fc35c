namespace SOLSALIO
{
    /// <summary>
    /// Helpers shared by the device code.
    /// </summary>
    public static class FWUtil
    {
        /// <summary>
        /// The Windows CTL_CODE macro: packs an I/O control code from its device type, function
        /// code, transfer method and required access.
        /// </summary>
        public static uint CTL_CODE(uint deviceType, uint function, uint method, uint access)
        {
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }
    }
}
