// Stand-in for the suite's observer tool, the maker's own program, which is not rebuilt here.
using System.Windows;
using Blt_Tof_Api_Ext;

namespace Blt_Tof_Observer
{
    /// <summary>
    /// A title and one line of text in place of the observer.
    /// </summary>
    public class ObserverWindow : Window
    {
        public ObserverWindow(BltTofApiExt bltTofApiExt)
        {
            Title = "Observer";
            Content = "This window stands in for the observer.";
        }
    }
}
