/*
 * Static helpers that show message boxes captioned with the shared AppTitle and test file names
 * against the platform's invalid characters.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace MSG2AlfrescoAddIn
{
    public class Utils
    {
        public static string AppTitle { get; set; }

        static Utils()
        {
            // Gives the caption a non-null start until a form assigns its own title.
            Utils.AppTitle = "";
        }

        public static bool IsValidFileName(string fileName)
        {
            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            return fileName.IndexOfAny(invalidFileNameChars) < 0;
        }

        public static void DisplayMessage(string message)
        {
            MessageBox.Show(message, AppTitle);
        }

        public static void DisplayError(string error, Exception ex)
        {
            // Appends each exception message down the InnerException chain, one per line; with
            // error "Copy failed", an outer "A" and an inner "B" the box shows three lines.
            while (ex != null)
            {
                error += "\r\n" + ex.Message;
                ex = ex.InnerException;
            }
            MessageBox.Show(error, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static Boolean AskYesNo(string question)
        {
            return (MessageBox.Show(question, AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }
    }
}
