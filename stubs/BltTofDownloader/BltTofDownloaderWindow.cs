// Stand-in for the suite's firmware downloader, the maker's own program, which is not rebuilt here.
using System.Windows;
using Blt_Tof_Api_Ext;

namespace Blt_Tof_Downloader
{
    /// <summary>
    /// A title and one line of text in place of the firmware downloader.
    /// </summary>
    public class BltTofDownloaderWindow : Window
    {
        public BltTofDownloaderWindow(BltTofApiExt bltTofApiExt)
        {
            Title = "Downloader";
            Content = "This window stands in for the firmware downloader.";
        }
    }
}
