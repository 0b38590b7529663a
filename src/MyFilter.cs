using System;
using System.Windows.Forms;

namespace IBosa
{
	/// <summary>
	/// Blocks keyboard and left mouse button messages sent to the given window.
	/// </summary>
	class MyFilter : IMessageFilter
	{
		#region IMessageFilter Members

		/// <summary>
		/// Returns true to swallow the message. 0x100 to 0x102 are key down, key up and char; 0x201
		/// to 0x203 are left button down, up and double click.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			// Messages for any other window pass through, so only the window set in hwnd is
			// blocked.
			if (this.hwnd != m.HWnd) return false;
			if (m.Msg >= 0x100 && m.Msg <= 0x102) return true;
			if (m.Msg >= 0x201 && m.Msg <= 0x203) return true;
			return false;
		}

		#endregion

		public IntPtr hwnd;
	}
}
