using Microsoft.Win32;

namespace LANLETRA.HDT.Functions 
{
    /// <summary>
    /// Every register filter above compares against this value, so changing it changes which
    /// registers any build lists.
    /// </summary>
    public class Build
    {
        // DANGER: NEVER define this constant to anything but NDA for checkin.
        private const BUILD_PRIVILEGE accessPrivilege = BUILD_PRIVILEGE.NDA;

        /// <summary>
        /// Constant per build; register lists filter against it.
        /// </summary>
        public static BUILD_PRIVILEGE ACCESS_PRIVILEGE
        {
            get 
            {
                return accessPrivilege;
            }
        }
    }
}
