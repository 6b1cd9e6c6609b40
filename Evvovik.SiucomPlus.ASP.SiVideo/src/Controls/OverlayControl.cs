using System.Drawing;
using System.Windows.Forms;

namespace Evvovik.SiucomPlus.ASP.SiVideo.Controls
{
	/// <summary>
	/// Small marker above the video views that shows the quadframe slot (1 to 4) the next image goes to.
	/// </summary>
	public class OverlayControl : UserControl
	{
		private int m_nSlot = 1;

		public OverlayControl()
		{
			Size = new Size(40, 40);
			BackColor = Color.FromArgb(231, 231, 222);
			Font = new Font(FontFamily.GenericSansSerif, 16f, FontStyle.Bold);
		}

		// Select the slot that is shown
		public void SwitchTo(int nSlot)
		{
			m_nSlot = nSlot;
			Invalidate();
		}

		// Place in the center of the parent
		public void Center()
		{
			if (Parent != null)
				Location = new Point((Parent.ClientSize.Width - Width) / 2, (Parent.ClientSize.Height - Height) / 2);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			TextRenderer.DrawText(e.Graphics, m_nSlot.ToString(), Font, ClientRectangle, Color.Black,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
}
