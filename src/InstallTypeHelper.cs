/*
 * Maps install-type text to the InstallType enum by exact, case-sensitive comparison with the four
 * string constants.
 */
namespace seldanix
{
    class InstallTypeHelper
    {
        public const string GREEN = "green";
        public const string SIMPLE = "simple";
        public const string CODE = "code";
        public const string PRESELL = "presell";

        /// <summary>
        /// Any string that matches none of the constants, null included, falls through to
        /// InstallType.NULL. For example, "Green" fails the comparison because of its capital
        /// letter.
        /// </summary>
        public static InstallType convert(string installType)
        {
            if (installType == GREEN)
            {
                return InstallType.GREEN;
            }
            else if (installType == SIMPLE)
            {
                return InstallType.SIMPLE;
            }
            else if (installType == CODE)
            {
                return InstallType.CODE;
            }
            else if (installType == PRESELL)
            {
                return InstallType.PRESELL;
            }
            else
            {
                return InstallType.NULL;
            }
        }
    }
}
