// Stand-in for the suite's logger, the maker's own program, which is not rebuilt here.
using System.Windows;
using Blt_Tof_Api_Ext;

namespace Blt_Tof_Logger
{
    /// <summary>
    /// A title and one line of text in place of the logger.
    /// </summary>
    public class BltTofLoggerWindow : Window
    {
        public BltTofLoggerWindow(BltTofApiExt bltTofApiExt)
        {
            Title = "Logger";
            Content = "This window stands in for the logger.";
        }
    }
}
