/*
 * Shows a message box above every other window by giving MessageBox a never-shown TopMost form as
 * its owner. The shorter overloads fill in an empty title and an OK button.
 */
using System.Windows.Forms;

namespace YouTubeOutput
{
    /// <summary>
    /// Overloaded version of the W.F MessageBox that defaults to TopMost=true
    /// </summary>
    public static class TopMostMessageBox
    {
       public static DialogResult Show(string message)
       {
           return Show(message, string.Empty, MessageBoxButtons.OK);
       }


        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            // The owner form is disposed as soon as the dialog returns its result.
            using (Form topMostForm = new Form())
            {
                topMostForm.TopMost = true;
                return MessageBox.Show(topMostForm, message, title, buttons);
            }
        }
    }
}
