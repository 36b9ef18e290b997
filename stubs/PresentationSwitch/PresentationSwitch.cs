// Stand-ins for the suite's presentation demos, the maker's own programs, which are not rebuilt
// here.
using System.Windows;
using Blt_Tof_Api_Ext;

namespace Presentation_Switch
{
    /// <summary>
    /// A title and one line of text in place of the presentation switch demo.
    /// </summary>
    public class PresentationSwitchWindow : Window
    {
        public PresentationSwitchWindow(BltTofApiExt bltTofApiExt)
        {
            Title = "Presentation switch";
            Content = "This window stands in for the presentation switch demo.";
        }
    }

    /// <summary>
    /// A title and one line of text in place of the first presentation.
    /// </summary>
    public class Presentation1Window : Window
    {
        public Presentation1Window(WindowConfig windowConfig)
        {
            Title = "Presentation 1";
            Content = "This window stands in for the first presentation.";
            WindowPlacement.place(this, windowConfig);
        }
    }

    /// <summary>
    /// A title and one line of text in place of the second presentation.
    /// </summary>
    public class Presentation2Window : Window
    {
        public Presentation2Window(WindowConfig windowConfig)
        {
            Title = "Presentation 2";
            Content = "This window stands in for the second presentation.";
            WindowPlacement.place(this, windowConfig);
        }
    }

    static class WindowPlacement
    {
        /// <summary>
        /// Opens the window at windowPosX, windowPosY where windowState is not 0.
        /// </summary>
        public static void place(Window window, WindowConfig windowConfig)
        {
            if (windowConfig.windowState != 0)
            {
                window.Left = windowConfig.windowPosX;
                window.Top = windowConfig.windowPosY;
            }
        }
    }
}
