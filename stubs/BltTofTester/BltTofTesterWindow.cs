// Stand-in for the suite's tester, the maker's own program, which is not rebuilt here.
using System.Windows;
using Blt_Tof_Api_Ext;

namespace Blt_Tof_Tester
{
    /// <summary>
    /// A title and one line of text in place of the tester.
    /// </summary>
    public class BltTofTesterWindow : Window
    {
        public BltTofTesterWindow(BltTofApiExt bltTofApiExt)
        {
            Title = "Tester";
            Content = "This window stands in for the tester.";
        }
    }
}
