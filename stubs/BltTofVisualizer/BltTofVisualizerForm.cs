// Stand-in for the suite's visualizer (the data stream, its statistics and register access), the
// maker's own program, which is not rebuilt here.
using System.Drawing;
using System.Windows.Forms;
using Blt_Tof_Api_Ext;

namespace Blt_Tof_Visualizer
{
    /// <summary>
    /// A title with the program mode and one line of text in place of the visualizer.
    /// </summary>
    public class BltTofVisualizerForm : Form, WindowInterface
    {
        public BltTofVisualizerForm(WindowConfig windowConfig)
        {
            Controls.Add(new Label { Text = "This window stands in for the visualizer.", AutoSize = true });

            if (windowConfig.windowState != 0)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(windowConfig.windowPosX, windowConfig.windowPosY);
            }

            setProgramMode(windowConfig.programMode);
        }

        public void setProgramMode(ProgramMode programMode)
        {
            Text = "Visualizer (" + programMode + ")";
        }
    }
}
