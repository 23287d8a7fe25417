/*
 * Wrapper whose Stable property carries one ProductVersion and stays null until assigned.
 */
namespace Rain
{
    public class VersionRet
    {
        public ProductVersion Stable
        {
            get;
            set;
        }
    }
}
