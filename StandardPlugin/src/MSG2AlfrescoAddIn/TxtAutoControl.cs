/*
 * Provides a search box with a drop-down list of matching folder paths. Each key-up restarts a 200
 * ms timer; when it fires, the typed words go to the AlfrescoNet client, and the folders that
 * contain every word fill an owner-drawn list. The list opens by growing the control and bringing
 * it to the front, and closes by shrinking it again; while it is open, a 50 ms timer polls for
 * left clicks outside it. Enter, Tab or a double-click copy a result into the text box, and
 * searching stays off until the box is emptied. The Alf client must be set before the first search
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MSG2AlfrescoAddIn
{
    public partial class TxtAutoControl : UserControl
    {
        
        /// <summary>
        /// Setter only; the client stored here serves every search made in GetSearchResults.
        /// </summary>
        public AlfrescoNetClient.AlfrescoNet Alf
        {
            set { alf = value; }
        }
        AlfrescoNetClient.AlfrescoNet alf = null;

        public static PluginInterface.SplitRenPluginInterface plugin = null;

        #region Members
        /// <summary>
        /// Text of the current search, which GetSearchResults splits on spaces.
        /// </summary>
        private string wordToSearch = "";
        /// <summary>
        /// Folder paths from the last search; UpdateListBox copies them into the list box.
        /// </summary>
        List<string> resultValues = new List<string>();
        /// <summary>
        /// Last text searched or inserted; UpdateListBox skips the search while the text still
        /// equals it, so a tick without edits doesn't query again.
        /// </summary>
        private string formerValue = string.Empty;
        /// <summary>
        /// Shared by item drawing and by ResizeListBox so both use the same layout; its flags and
        /// alignment are set in InitializeOwnerDrawnListBox.
        /// </summary>
        StringFormat newStringFormat = new StringFormat();
        /// <summary>
        /// Bounds passed to MeasureString when ResizeListBox measures each item.
        /// </summary>
        SizeF layoutSize = new SizeF(1000, 200);

        /// <summary>
        /// While false, key-ups no longer start searches; a pick clears it and emptying the text
        /// box sets it again.
        /// </summary>
        bool newSelection = true;   // verifie si une nouvelle selection s'effectue

        /// <summary>
        /// Polls the mouse only while the list is shown: ShowListBox starts it and HideListBox
        /// stops it.
        /// </summary>
        Timer mouseTimer = new Timer();
        Timer searchTimer = new Timer();
        #endregion

        #region Constructor
        public TxtAutoControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it attaches handlers to listBoxResults,
            // which InitializeComponent creates.
            InitializeOwnerDrawnListBox();

            mouseTimer.Tick += new EventHandler(mouseTimer_Tick);
            searchTimer.Tick += new EventHandler(searchTimer_Tick);
            // Debounce: with keys released 100 ms apart, each key-up restarts the timer, so the
            // search runs once, 200 ms after the last key-up.
            searchTimer.Interval = 200;
        }
        #endregion
        #region Delegates
        public delegate void TextChangedDelegate(System.EventArgs e);
        public delegate void ItemChangedDelegate(System.EventArgs e);
        public delegate void ExpandedDelegate(object sender);

        /// <summary>
        /// Raised with a new EventArgs on every edit. A pick by Enter or double-click can raise it
        /// twice: once from assigning the text, and once explicitly.
        /// </summary>
        public event TextChangedDelegate TextChanged = null;
        /// <summary>
        /// Raised on every selection change, including those made with the arrow keys.
        /// </summary>
        public event ItemChangedDelegate ItemChanged = null;
        /// <summary>
        /// Raised with this control each time ShowListBox opens the list.
        /// </summary>
        public event ExpandedDelegate Expanded = null;
        #endregion

        #region Events and Event handlers

        #region Textbox Events

        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // Emptying the box turns searching back on; otherwise newSelection alone decides
            // whether this key-up restarts the timer.
            if (txtSearch.Text == "")
            {
                newSelection = true;
            }
            if (newSelection)
            {
                // stop the search timer and re-start it,  this will provide a timeout
                searchTimer.Stop();
                searchTimer.Start();
            }
        }

        private void txtSearch_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Tab is caught here, before focus moves on. The selected result replaces the
            // ';'-separated segment at the caret, and formerValue takes the new text so the next
            // tick doesn't search it.
            if (e.KeyCode == Keys.Tab && listBoxResults.Visible)
            {
                InsertWord((string)listBoxResults.SelectedItem);
                HideListBox();
                formerValue = txtSearch.Text;
            }
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // The arrow keys move the list selection while focus stays in the text box. Down stops
            // at the last item; Up from index 0 moves to -1, leaving nothing selected.
            switch (e.KeyCode)
            {
                case Keys.Down:
                    if (listBoxResults.Visible && listBoxResults.SelectedIndex < listBoxResults.Items.Count - 1)
                    {
                        listBoxResults.SelectedIndex++;
                    }
                    break;
                case Keys.Up:
                    if (listBoxResults.Visible && listBoxResults.SelectedIndex >= 0)
                    {
                        listBoxResults.SelectedIndex--;
                    }
                    break;
                case Keys.Return:
                    // Enter copies the selected result, turns searching off and stops any pending
                    // tick, so the pick doesn't reopen the list.
                    if (listBoxResults.Visible && listBoxResults.SelectedIndex >= 0)
                    {
                        txtSearch.Text = listBoxResults.SelectedItem.ToString();
                        newSelection = false;
                        searchTimer.Stop();
                        // The list is hidden, and TextChanged raised, only for a non-empty item.
                        if (listBoxResults.SelectedItem.ToString().Length > 0)
                        {
                            HideListBox();
                            if (TextChanged != null)
                            {
                                TextChanged(new EventArgs());
                            }
                        }
                    }
                    break;
            }
        }

        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            if (txtSearch.Text == "")
            {
                newSelection = true;
            }
            if (TextChanged != null)
            {
                TextChanged(new EventArgs());
            }

        }

        #endregion

        //
        // show / hide for the listbox 
        //

        private void mouseTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The list's client area is widened by the scroll bar width so that dragging the
                // scroll bar isn't taken as an outside click; a click on the text box above the
                // list counts as outside and closes it.
                if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
                {
                    int vertScrollBarWidth = SystemInformation.VerticalScrollBarWidth;
                    Rectangle listBoxDims = listBoxResults.ClientRectangle;
                    listBoxDims.Width += vertScrollBarWidth;
                    if ((listBoxResults != null && !listBoxDims.Contains(listBoxResults.PointToClient(Cursor.Position))))
                    {
                        HideListBox();
                        this.mouseTimer.Stop();
                    }
                }
            }
            catch
            {
            }
        }

        private void TxtAutoControl_Leave(object sender, EventArgs e)
        {
            HideListBox();
        }  
        #region ListBox Events

        /// <summary>
        /// Same key handling as txtSearch_KeyDown, for when the list itself has focus.
        /// </summary>
        private void listBoxResults_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Down:
                    if (listBoxResults.Visible && listBoxResults.SelectedIndex < listBoxResults.Items.Count - 1)
                    {
                        listBoxResults.SelectedIndex++;
                    }
                    break;
                case Keys.Up:
                    if (listBoxResults.Visible && listBoxResults.SelectedIndex >= 0)
                    {
                        listBoxResults.SelectedIndex--;
                    }
                    break;
                case Keys.Return:
                    if (listBoxResults.Visible && listBoxResults.SelectedIndex >= 0)
                    {
                        txtSearch.Text = listBoxResults.SelectedItem.ToString();
                        newSelection = false;
                        searchTimer.Stop();
                        if (listBoxResults.SelectedItem.ToString().Length > 0)
                        {
                            HideListBox();
                            if (TextChanged != null)
                            {
                                TextChanged(new EventArgs());
                            }
                        }
                    }
                    break;
            }
        }

        private void listBoxResults_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ItemChanged != null)
            {
                ItemChanged(new EventArgs());
            }
        }


        private void listBoxResults_DoubleClick(object sender, EventArgs e)
        {
            // A double-click picks the selected result exactly as Enter does.
            if (listBoxResults.Visible && listBoxResults.SelectedIndex >= 0)
            {
                txtSearch.Text = listBoxResults.SelectedItem.ToString();
                newSelection = false;
                searchTimer.Stop();
                if (listBoxResults.SelectedItem.ToString().Length > 0)
                {
                    HideListBox();
                    if (TextChanged != null)
                    {
                        TextChanged(new EventArgs());
                    }
                }
            }
        }
        #endregion
        #endregion  

        #region Functions


        #region Events handlers
        /// <summary>
        /// XORs each character with the key character at the same position modulo the key length,
        /// so the key repeats: a 5-character text with a 2-character key uses key indices
        /// 0,1,0,1,0. Applying it again with the same key gives back the original text.
        /// </summary>
        internal static string Crypt(string text, string key)
        {
            string res = "";
            int keyLength = key.Length;
            for (int c = 0; c < text.Length; c++)
            {
                res += (Char)(text[c] ^ key[c % keyLength]);
            }
            return res;
        }
        #endregion

        #region ListBox Events (ownder drawn)

        /// <summary>
        /// Attaches the draw, measure and double-click handlers that InitializeComponent leaves
        /// unset, and anchors drawn text at the top-left of each row.
        /// </summary>
        private void InitializeOwnerDrawnListBox()
        {
            this.listBoxResults.DrawItem += new DrawItemEventHandler(this.listBoxResults_DrawItem);
            this.listBoxResults.MeasureItem += new MeasureItemEventHandler(this.listBoxResults_MeasureItem);
            this.listBoxResults.DoubleClick += new EventHandler(this.listBoxResults_DoubleClick);
            newStringFormat.FormatFlags = StringFormatFlags.DisplayFormatControl;
            newStringFormat.Alignment = StringAlignment.Near;
            newStringFormat.LineAlignment = StringAlignment.Near;
        }

        /// <summary>
        /// Paints the row background (blue when selected, white otherwise), then draws the trimmed
        /// item text with every case-insensitive occurrence of the search text in blue.
        /// </summary>
        private void listBoxResults_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            Graphics g = e.Graphics;
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                g.FillRectangle(Brushes.CornflowerBlue, e.Bounds);
            }
            else
            {
                g.FillRectangle(Brushes.White, e.Bounds);
            }

            // Exceptions are swallowed, such as Items[-1] when there is no item to draw, so that
            // the focus rectangle and ResizeListBox still run.
            try
            {
                ListBox listBox = (ListBox)sender;
                string itemText = listBox.Items[e.Index].ToString();
                PointF position = new PointF(e.Bounds.X, e.Bounds.Y);
                string searchText = txtSearch.Text.ToLower();

                if (itemText.Length > 0)
                {
                    Font regularFont = new Font(e.Font, FontStyle.Regular);
                    string remaining = itemText.Trim();
                    int matchIndex = remaining.ToLower().IndexOf(searchText);

                    if (matchIndex < 0 || searchText.Length == 0)
                    {
                        e.Graphics.DrawString(remaining, regularFont, Brushes.Black, position, newStringFormat);
                    }
                    else
                    {
                        // Draw the text in parts: before the match, the match (highlighted), after the match
                        string[] parts = new string[3];
                        // Each pass draws the text before the match, the match, and the text up to
                        // the next match, then cuts remaining to begin at that next match.
                        // Example: search "ab", item "xAbyab": the first pass draws "x", then "Ab"
                        // in blue, then "y"; the second pass draws "ab" in blue and ends because
                        // the match reaches the end.
                        while (matchIndex >= 0 && remaining.Length > 0)
                        {
                            for (int p = 0; p < 3; p++)
                            {
                                parts[p] = "";
                            }
                            if (matchIndex > 0)
                            {
                                parts[0] = remaining.Substring(0, matchIndex);
                            }
                            parts[1] = remaining.Substring(matchIndex, searchText.Length);

                            if (remaining.Length > matchIndex + searchText.Length)
                            {
                                parts[2] = remaining.Substring(matchIndex + searchText.Length);
                                int nextIndex = parts[2].ToLower().IndexOf(searchText);
                                if (nextIndex >= 0)
                                {
                                    remaining = parts[2].Substring(nextIndex);
                                    matchIndex = remaining.ToLower().IndexOf(searchText);
                                    parts[2] = parts[2].Substring(0, nextIndex);
                                }
                                else
                                {
                                    matchIndex = -1;
                                }
                            }
                            else if (remaining.Length == matchIndex + searchText.Length)
                            {
                                matchIndex = -1;
                            }

                            for (int p = 0; p < 3; p++)
                            {
                                if (parts[p].Length != 0)
                                {
                                    SizeF singleSize = e.Graphics.MeasureString(parts[p], regularFont);
                                    SizeF doubleSize = e.Graphics.MeasureString(parts[p] + parts[p], regularFont);
                                    e.Graphics.DrawString(parts[p], regularFont, p == 1 ? Brushes.Blue : Brushes.Black, position, newStringFormat);
                                    // Measuring a part twice and subtracting its single width
                                    // gives the width without the fixed padding MeasureString
                                    // adds, so the parts join without gaps.
                                    position.X += doubleSize.Width - singleSize.Width;
                                }
                            }
                        }
                    }
                    regularFont.Dispose();
                }
            }
            catch
            {
            }

            e.DrawFocusRectangle();
            ResizeListBox(sender, e);
        }

        private void listBoxResults_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight += 5;
        }

        // On Search 
        private void searchTimer_Tick(object sender, EventArgs e)
        {
            // One search per pause in typing; the next key-up starts the timer again.
            searchTimer.Stop();
            // Errors are ignored here; GetSearchResults reports its own through
            // Utils.DisplayError.
            try
            {
                UpdateListBox();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only words longer than 2 characters are sent to the server, but a folder is kept only if
        /// it contains every word, short ones included, ignoring case. Duplicates across words are
        /// dropped. On error the box is cleared and resultValues emptied.
        /// </summary>
        private void GetSearchResults()
        {
            List<string> list = new List<string>();
            string[] results = null;
            try
            {
                if (wordToSearch != "")
                {
                    // Example: "abc de" queries only "abc", yet each folder returned must contain
                    // both "abc" and "de".
                    string[] words = wordToSearch.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 0)
                    {
                        List<string> allResults = new List<string>();

                        foreach (string word in words)
                        {
                            if (word.Length > 2)
                            {
                                // Needs alf to have been set through Alf; if it is null, the call
                                // throws inside the try, so the error box appears and the text is
                                // cleared.
                                string[] pathFolders = alf.GetSearchResult_PathFolders(word);
                                if (pathFolders.Length > 0)
                                {
                                    foreach (string folder in pathFolders)
                                    {
                                        bool validResult = true;
                                        foreach (string word1 in words)
                                        {
                                            if (!folder.ToLower().Contains(word1.ToLower()))
                                            {
                                                validResult = false;
                                                break;
                                            }
                                        }
                                        if (validResult && !allResults.Contains(folder))
                                        {
                                            allResults.Add(folder);
                                        }
                                    }
                                }
                            }
                        }

                        results = allResults.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
                // Clearing the text raises TextChanged and turns searching back on.
                txtSearch.Text = "";
                resultValues = list;
                return;
            }

            if (results != null && results.Length > 0)
            {
                foreach (string result in results)
                {
                    list.Add(result);
                }
            }

            resultValues = list;
        }

        private void ShowListBox()
        {
            // With the sizes set by InitializeComponent, the width is 214 + 18 + 1 = 233, so the
            // list spans both the text box and the icon.
            this.Size = new Size(txtSearch.Width + pictureBoxSearch.Width + 1, listBoxResults.Height + listBoxResults.Top);
            listBoxResults.Width = txtSearch.Width + pictureBoxSearch.Width + 1;
            listBoxResults.Left = txtSearch.Left;
            // 17 pixels below the text box's top, so the list covers the bottom of the
            // 21-pixel-high text box.
            listBoxResults.Top = txtSearch.Top + 17;
            listBoxResults.Visible = true;

            // Brings the control to the front so the grown control draws above the other controls
            // next to it.
            this.BringToFront();

            if (Expanded != null)
            {
                Expanded(this);
            }

            // Every 50 ms, mouseTimer_Tick checks for a left click outside the list.
            this.mouseTimer.Interval = 50;
            this.mouseTimer.Start();
        }

        public void HideListBox()
        {
            listBoxResults.Visible = false;
            // The mouse is polled only while the list is open.
            this.mouseTimer.Stop();
            // Shrinks the control back to the text box alone: a 21-pixel-high box gives a height
            // of 28.
            this.Size = new Size(this.Width, this.txtSearch.Height + 7);
        }

        /// <summary>
        /// Update the ListBox with the new search text.
        /// </summary>
        private void UpdateListBox()
        {
            // Runs only when the text has changed since the last search or insert.
            if (txtSearch.Text != formerValue)
            {
                formerValue = wordToSearch = txtSearch.Text;

                // Texts of 2 characters or fewer close the list without a query.
                if (wordToSearch.Length > 2)
                {
                    GetSearchResults();

                    if (resultValues.Count > 0)
                    {
                        // The list is shown before it is filled; focus then goes back to the text
                        // box so typing continues there.
                        ShowListBox();
                        listBoxResults.Items.Clear();
                        foreach (string o in resultValues.ToArray())
                        {
                            listBoxResults.Items.Add(o);
                        }

                        txtSearch.Focus();
                    }
                    else
                    {
                        HideListBox();
                    }
                }
                else
                {
                    HideListBox();
                }
            }
        }


        // Viewer Functions
        private void ResizeListBox(object sender, DrawItemEventArgs e)
        {
            // Measures every item within layoutSize using the shared format and keeps the widest
            // width in maxWidth.
            float maxWidth = 0;
            Font regularFont = new Font(e.Font, FontStyle.Regular);
            for (int iIndex = 0; iIndex < listBoxResults.Items.Count; iIndex++)
            {
                SizeF size = e.Graphics.MeasureString(listBoxResults.Items[iIndex].ToString(),
                    regularFont, layoutSize, newStringFormat);

                if (size.Width > maxWidth)
                {
                    maxWidth = size.Width;
                }
            }
            regularFont.Dispose();
        }


        /// <summary>
        /// Replaces the ';'-separated segment around the caret with newTag and keeps the rest.
        /// Example: in "abc;de;fg" with the caret at 5, the previous ';' is at 3 and the next at 6,
        /// so the text becomes "abc;" + newTag + ";fg" and the caret is placed just after newTag.
        /// </summary>
        private void InsertWord(string newTag)
        {
            string text = txtSearch.Text;
            int position = txtSearch.SelectionStart;

            // Find tag start position
            int startPos = text.LastIndexOf(';', position < 1 ? 0 : position - 1);
            // With no ';' before the caret, the segment starts at 0; otherwise it starts just
            // after the ';'.
            startPos = startPos == -1 ? 0 : startPos + 1;

            // Find tag end position
            int endPos = text.IndexOf(';', position);

            string head = text.Substring(0, startPos) + newTag;
            txtSearch.Text = head + (endPos == -1 ? "" : text.Substring(endPos, text.Length - endPos));
            txtSearch.SelectionStart = head.Length;
        }
        #endregion

        #endregion
    }
}
