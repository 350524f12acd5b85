/*
 * Runs a handler once after a delay through a one-shot Windows Forms timer, while the form's
 * enabled top-level controls are disabled and, if asked, the wait cursor shows. Execute disables
 * controls and starts the timer; the first tick stops it, calls the handler with null arguments,
 * then restores the cursor and controls and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace StandardPlugin
{
    class ABitLater
    {
        static List<Control> DisableControls(Form parentForm)
        {
            List<Control> theControlList = new List<Control>();
            if (parentForm != null)
            {
                // Only direct children of the form are touched, and only those enabled now, so
                // controls already disabled stay disabled after restore.
                foreach (Control c in parentForm.Controls)
                {
                    if (c.Enabled)
                    {
                        theControlList.Add(c);
                        c.Enabled = false;
                    }
                }
            }

            // Pumps pending messages so the disabled state is painted before the delay begins.
            Application.DoEvents();
            return theControlList;
        }
        static void EnableControls(List<Control> c)
        {
            c.ForEach(x =>
            {
                x.Enabled = true;
            }); 
            Application.DoEvents();
        }
        /// <summary>
        /// 後でやらせたいときに使うやつ Timerを使ってるだけです
        /// </summary>
        /// <param name="handler">ハンドル</param>
        /// <param name="time">時間</param>
        public static void Execute(EventHandler handler, int time,bool waitCursor, System.Windows.Forms.Form parentForm)
        {
            Timer theTimer = new Timer();
            theTimer.Interval = time;

            List<Control> disabled = DisableControls(parentForm);
            if (waitCursor)
            {
                Application.UseWaitCursor = true;
            }

            theTimer.Tick += new EventHandler((a, b) =>
            {
                // Stopped first so the handler runs once even if it takes longer than the
                // interval.
                theTimer.Stop();
                try
                {
                    handler(null, null);
                }
                finally
                {
                    // In finally, so the cursor and controls are restored and the timer is
                    // disposed even when the handler throws.
                    if(waitCursor){
                        Application.UseWaitCursor = false;
                    }
                    EnableControls(disabled);
                    theTimer.Dispose();
                }
              


            });
            theTimer.Start();
        }
    }
}
