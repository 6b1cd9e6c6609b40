/*
 * A panel that lets whatever lies behind it show through: it requests the transparent extended
 * window style and paints no background of its own, and derived classes can call InvalidateEx to
 * have the parent redraw the area under it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Evvovik.SivisionConnect.ManagementConsole.Controls {

    public class TransparentPanel : Panel {
        #region Overrides

        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20; //WS_EX_TRANSPARENT
                return cp;
            }
        }

        #endregion

        #region Protected methods

        protected void InvalidateEx() {
            if (Parent == null) return;
            Rectangle rect = new Rectangle(Location, Size);
            // Location is in the parent's client coordinates, so this rectangle covers the panel
            // exactly; true also repaints the parent's child controls there.
            Parent.Invalidate(rect, true);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent) {
            //do not call base class
        }

        #endregion
    }
}
