// Stand-in for the outside WinForms helper System.Windows.Forms.MessageBoxManager, which no
// served package holds. RainClassroom calls only Show_InvokeRequired: it shows a plain WinForms
// MessageBox, on the UI thread of an open form when the caller is on another thread (the
// helper's name says it takes care of InvokeRequired), and returns the button pressed.
using System.Linq;

namespace System.Windows.Forms
{
    public static class MessageBoxManager
    {
        public static DialogResult Show_InvokeRequired(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Form owner = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.IsDisposed && f.IsHandleCreated);
            if (owner != null && owner.InvokeRequired)
            {
                return (DialogResult)owner.Invoke(new Func<DialogResult>(() => MessageBox.Show(owner, text, caption, buttons, icon, defaultButton)));
            }
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
