/*
 * Static helpers shared by the add-in: a file-name check and message boxes that all use AppTitle
 * as their caption. The static constructor sets AppTitle before any helper can read it.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace MSG2AlfrescoAddIn
{
    public class Utils
    {
        #region Public Properties
        public static string AppTitle { get; set; }
        #endregion


        #region Constructor
        static Utils()
        {
            AppTitle = "";
        }

        public Utils() { }
        #endregion

        #region Static methods
        /// <summary>
        /// Validate the string value as a valid file name
        /// </summary>
        public static bool IsValidFileName(string fileName)
        {
            char[] invalidFilenameChars = System.IO.Path.GetInvalidFileNameChars();

            // True only when fileName contains none of the characters that
            // Path.GetInvalidFileNameChars returns.
            return (-1 == fileName.IndexOfAny(invalidFilenameChars));
        }
        #endregion

        #region MessageBoxes

        /// <summary>
        /// Display a simple message.
        /// </summary>
        /// <param name="message">The Message to Display</param>
        public static void DisplayMessage(string message)
        {
            MessageBox.Show(message, Utils.AppTitle);
        }

        /// <summary>
        /// Display an exception
        /// </summary>
        public static void DisplayError(string error, Exception ex)
        {
            string message = error;

            // Appends the message of each exception in the inner-exception chain on its own line.
            // For example, error "Failed" with an outer exception "A" wrapping "B" shows
            // "Failed\r\nA\r\nB".
            while (ex != null)
            {
                message = message + "\r\n" + ex.Message;
                ex = ex.InnerException;
            }

            MessageBox.Show(message, Utils.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static bool AskYesNo(string question)
        {
            // Returns true only for Yes; any other result gives false.
            if (DialogResult.Yes == MessageBox.Show(question, Utils.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                return true;
            }

            return false;
        }


        #endregion

    }
}
