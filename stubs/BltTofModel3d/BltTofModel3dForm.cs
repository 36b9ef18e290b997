// Stand-in for the suite's Model3d, which renders the data stream as a 3D point cloud: the maker's
// own program, which is not rebuilt here.
using System.Drawing;
using System.Windows.Forms;
using Blt_Tof_Api_Ext;

namespace Blt_Tof_Model3d
{
    /// <summary>
    /// A title with the program mode, one line of text in place of Model3d, and the OpenGL view it
    /// was given.
    /// </summary>
    public class BltTofModel3dForm : Form, WindowInterface
    {
        public BltTofModel3dForm(WindowConfig windowConfig)
        {
            Controls.Add(new Label
            {
                Text = "This window stands in for Model3d." + "\n" +
                       "OpenGL position " + windowConfig.openGlPosX + ", " + windowConfig.openGlPosY + ", " + windowConfig.openGlPosZ +
                       ", angles " + windowConfig.openGlAngleX + ", " + windowConfig.openGlAngleY,
                AutoSize = true
            });

            if (windowConfig.windowState != 0)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(windowConfig.windowPosX, windowConfig.windowPosY);
            }

            setProgramMode(windowConfig.programMode);
        }

        public void setProgramMode(ProgramMode programMode)
        {
            Text = "Model3d (" + programMode + ")";
        }
    }
}
