// Stand-in for the suite's security zone demo, the maker's own program, which is not rebuilt here.
using System.Windows;
using Blt_Tof_Api_Ext;

namespace Security_Zone
{
    /// <summary>
    /// A title and one line of text in place of the security zone demo.
    /// </summary>
    public class SecurityZoneWindow : Window
    {
        public SecurityZoneWindow(BltTofApiExt bltTofApiExt)
        {
            Title = "Security zone";
            Content = "This window stands in for the security zone demo.";
        }
    }
}
