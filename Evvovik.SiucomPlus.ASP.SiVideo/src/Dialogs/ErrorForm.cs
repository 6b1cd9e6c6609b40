using System.Drawing;
using System.Windows.Forms;

namespace Evvovik.SiucomPlus.ASP.SiVideo.Dialogs
{
	/// <summary>
	/// Non-modal error box. It stays until the application hides it (the next command does) or the
	/// user presses OK; it is hidden, not closed, so it can be shown again.
	/// </summary>
	public class ErrorForm : Form
	{
		private delegate void ShowErrorDelegate(string strCaption, string strText);

		private readonly Label m_Text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

		public ErrorForm()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			TopMost = true;
			ClientSize = new Size(360, 140);
			Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
			ok.Click += (s, e) => Hide();
			Controls.Add(m_Text);
			Controls.Add(ok);
			FormClosing += (s, e) =>
			{
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					Hide();
				}
			};
		}

		public void ShowError(string strCaption, string strText)
		{
			if (InvokeRequired)
			{
				Invoke(new ShowErrorDelegate(ShowError), strCaption, strText);
				return;
			}
			Text = strCaption;
			m_Text.Text = strText;
			Show();
			BringToFront();
		}
	}
}
