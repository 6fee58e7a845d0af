/*
 * Holds a three-part version number in public integer fields; ToString joins them with dots, so 1,
 * 4 and 0 give "1.4.0".
 */
namespace EVTARIX.SAA
{
    public class AdapterVersion
    {
        public int Major;
        public int Minor;
        public int Patch;

        public override string ToString()
        {
            return Major.ToString() + "." + Minor.ToString() + "." + Patch.ToString();
        }

        public AdapterVersion()
        {
        }

        public AdapterVersion(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }
    }
}
