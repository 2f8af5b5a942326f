/*
 * Shows a message box with a blocking Invoke on the owner's UI thread when the owner is visible,
 * so a background thread still gets the result back. Otherwise it shows an unowned box on the
 * calling thread.
 */
using System.Windows.Forms;

namespace LANRONIX.Tools				 
{		
	static class MessageBoxEx
	{
		delegate void ShowDelegate();

		public static DialogResult Show(Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
		    var messageBoxResult = DialogResult.None;

			if (owner != null && owner.Visible)
				owner.Invoke((ShowDelegate) (() => { messageBoxResult = MessageBox.Show(owner, text, caption, buttons, icon); }));
			else
			{
				messageBoxResult = MessageBox.Show(text, caption, buttons, icon);
			}
            
		    return messageBoxResult;

		}
	}
}
