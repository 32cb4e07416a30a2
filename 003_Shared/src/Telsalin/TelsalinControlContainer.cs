using System.Windows.Forms;

namespace Telsalin
{
    /// <summary>A UserControl holding one control docked to fill it; a null control leaves it empty.</summary>
    internal class TelsalinControlContainer : UserControl
    {
        public TelsalinControlContainer(Control control)
        {
            if (control != null) {
                control.Dock = DockStyle.Fill;
                Controls.Add(control);
            }
        }
    }
}
