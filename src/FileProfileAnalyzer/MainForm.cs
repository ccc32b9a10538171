/*
 * Holds a project of profiles and shows one table of the selected profile in an events list, a
 * summary and a graph. Selection runs as a chain: UpdateProfileList fills the profile list and
 * calls OnProfileSelected, which fills the file list and calls OnFileSelected, which picks mTable
 * and calls UpdateFilterValues and UpdateViews. While a list is refilled, mListing is set, so the
 * SelectedIndexChanged events that the refill raises return at once and each step calls the next
 * itself exactly once. The filters in mGraphView.Filters, set from the command line or the filter
 * bar, decide which rows the events list and the graph get, and the selected events reach the
 * graph as mSelected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace FileProfileAnalyzer
{
    // The main window: holds the project and shows the selected profile in the events list, the summary and the graph
    public class MainForm : Form
    {
        /// <summary>
        /// The filter bar uses the position of a name as the Table.Row column index that it gives
        /// to the filters and to IsTextColumn, so this order has to follow those indices.
        /// </summary>
        private static string[] sColumnNames =
        {
            "Type", "Tag", "Device", "Archive", "File", "Time", "Seek Time", "Read Time", "Write Time", "Actual Time",
            "Layer", "Location", "Offset", "Read Size", "Write Size", "Priority", "Delay Time", "Idle Time",
            "Read Throughput", "Write Throughput", "Inter Seek Time", "Intra Seek Time", "Read Duplicate", "Write Duplicate"
        };
        private static string sProjectFilter = "Project files (*.xml)|*.xml|All files (*.*)|*.*";

        /// <summary>
        /// New Project and a successful Open Project replace it rather than clear it.
        /// </summary>
        private Project mProject = new Project();
        private Profile mProfile;                   // the selected profile
        /// <summary>
        /// Holds the whole table of mProfile, one of its per-path tables, or an empty table when no
        /// profile is selected; UpdateViews, the graph and the filter values all read from it.
        /// </summary>
        private Table mTable = new Table();         // the table the views show
        /// <summary>
        /// OnEventSelected rebuilds it and UpdateViews empties it, because refilling the list drops
        /// the old selection; the graph's Draw receives it.
        /// </summary>
        private Table mSelected = new Table();      // the rows selected in the events list
        private GraphView mGraphView = new GraphView();
        /// <summary>
        /// Every profile that is added or loaded gets this format, so all titles stay in one
        /// format.
        /// </summary>
        private Profile.TitleFormatType mTitleFormat = Profile.TitleFormatType.ShortDateTime;
        /// <summary>
        /// OnProfileSelected and OnFileSelected check it first.
        /// </summary>
        private bool mListing;                      // set while a list is filled

        private ListBox mProfileList = new ListBox();
        private ListBox mFileList = new ListBox();
        private ListView mEventList = new ListView();
        private TextBox mSummaryText = new TextBox();
        private Panel mGraphPanel = new Panel();
        private PictureBox mGraphCanvas = new PictureBox();
        private ComboBox mFilterColumn = new ComboBox();
        private ComboBox mFilterValue = new ComboBox();
        private Label mFilterCount = new Label();
        private ToolStripMenuItem mTitleFormatMenu = new ToolStripMenuItem("&Title format");

        #region - Construction / Destruction -

        /// <summary>
        /// The controls and the menu are built before the command line is read, because adding a
        /// profile there already fills the lists. The time range and the last time each add their
        /// own TimeFilter, so both may be active at once; UpdateViews then shows the loaded profile
        /// through them.
        /// </summary>
        public MainForm()
        {
            Text = Globals.ToolName + " " + Globals.ToolVersion;
            Size = new Size(1000, 700);

            mGraphView.Graph = new ThroughputGraph();

            CreateControls();
            CreateMenu();

            // the options of the command line
            string commandLine = Environment.CommandLine;
            string fileName;
            int start, end, lastTime;

            if (CommandLine.GetFileName(commandLine, out fileName))
            {
                // Path.GetFullPath resolves a relative name against the current directory.
                AddProfiles(new string[] { Path.GetFullPath(fileName) });
            }

            if (CommandLine.GetTimeRange(commandLine, out start, out end))
            {
                mGraphView.Filters.Add(new Table.Row.TimeFilter(start, end));
            }

            // Runs only when a profile was loaded, which is then the one at index 0 of the new
            // project. The window ends at the profile's last time: with an end of 5000000 and
            // -l1000000, the filter keeps 4000000 to 5000000.
            if (CommandLine.GetLastTime(commandLine, out lastTime) && mProject.Profiles.Count != 0)
            {
                long profileStart, profileEnd;
                mProject.Profiles[0].Table.GetTimeRange(out profileStart, out profileEnd);
                mGraphView.Filters.Add(new Table.Row.TimeFilter(profileEnd - lastTime, profileEnd));
            }

            UpdateViews();
        }

        private void CreateMenu()
        {
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&New Project", null, OnNewProject);
            fileMenu.DropDownItems.Add("&Open Project...", null, OnOpenProject);
            fileMenu.DropDownItems.Add("&Save Project...", null, delegate { SaveProject(); });
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("&Add Profile...", null, OnAddProfile);
            fileMenu.DropDownItems.Add("&Remove Profile", null, OnRemoveProfile);
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("E&xit", null, delegate { Close(); });

            // Adds one checkable item for each title format; its Tag carries the value that
            // OnTitleFormat reads back.
            foreach (Profile.TitleFormatType format in Enum.GetValues(typeof(Profile.TitleFormatType)))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(format.ToString(), null, OnTitleFormat);
                item.Tag = format;
                item.Checked = (format == mTitleFormat);
                mTitleFormatMenu.DropDownItems.Add(item);
            }

            ToolStripMenuItem viewMenu = new ToolStripMenuItem("&View");
            viewMenu.DropDownItems.Add(mTitleFormatMenu);

            ToolStripMenuItem helpMenu = new ToolStripMenuItem("&Help");
            helpMenu.DropDownItems.Add("&Run Tests", null, delegate { TestBed.Run(); });
            helpMenu.DropDownItems.Add("&About", null, delegate { MessageBox.Show(this, Globals.ToolName + " " + Globals.ToolVersion, "About"); });

            MenuStrip menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { fileMenu, viewMenu, helpMenu });
            MainMenuStrip = menu;
            Controls.Add(menu);
        }

        private void CreateControls()
        {
            // the profiles and the files of the selected profile on the left
            mProfileList.SelectedIndexChanged += delegate { OnProfileSelected(); };
            mFileList.SelectedIndexChanged += delegate { OnFileSelected(); };

            SplitContainer lists = new SplitContainer();
            lists.Dock = DockStyle.Fill;
            lists.Orientation = Orientation.Horizontal;
            AddWithLabel(lists.Panel1, mProfileList, "Profiles");
            AddWithLabel(lists.Panel2, mFileList, "Files");

            // the views on the right
            mEventList.Dock = DockStyle.Fill;
            mEventList.View = View.Details;
            mEventList.FullRowSelect = true;
            mEventList.HideSelection = false;
            mEventList.SelectedIndexChanged += OnEventSelected;

            foreach (string name in sColumnNames)
            {
                mEventList.Columns.Add(name, 90);
            }

            mSummaryText.Dock = DockStyle.Fill;
            mSummaryText.Multiline = true;
            mSummaryText.ReadOnly = true;
            mSummaryText.ScrollBars = ScrollBars.Vertical;
            mSummaryText.Font = new Font(FontFamily.GenericMonospace, 9);

            mGraphPanel.Dock = DockStyle.Fill;
            mGraphPanel.AutoScroll = true;
            // A new panel size changes the width that the graph is laid out for.
            mGraphPanel.Resize += delegate { UpdateGraph(); };
            mGraphPanel.Controls.Add(mGraphCanvas);
            // UpdateGraph sizes the canvas; each paint draws mTable through the active filters,
            // with the selected rows.
            mGraphCanvas.Paint += delegate(object sender, PaintEventArgs e)
            {
                mGraphView.Graph.Draw(e.Graphics, mGraphCanvas.Width, mGraphCanvas.Height, mTable, mGraphView.Filters, mSelected);
            };
            mGraphCanvas.MouseClick += OnGraphClick;

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            AddTab(tabs, mEventList, "Events");
            AddTab(tabs, mSummaryText, "Summary");
            AddTab(tabs, mGraphPanel, "Graph");

            // Mono's ListView loses its column header when it is filled on a hidden tab; a change of view lays it out again
            tabs.SelectedIndexChanged += delegate
            {
                mEventList.View = View.List;
                mEventList.View = View.Details;
            };

            // the filter bar above the views
            mFilterColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            mFilterColumn.Items.AddRange(sColumnNames);
            // This is set before the handler is attached, so no filter values are listed yet for
            // the still empty table.
            mFilterColumn.SelectedIndex = Table.Row.DEVICE_INDEX;
            mFilterColumn.SelectedIndexChanged += delegate { UpdateFilterValues(); };
            mFilterValue.Width = 250;
            mFilterCount.AutoSize = true;

            Button addButton = new Button();
            addButton.Text = "Add";
            addButton.Click += OnAddFilter;

            Button clearButton = new Button();
            clearButton.Text = "Clear";
            clearButton.Click += delegate { mGraphView.Filters.Clear(); UpdateViews(); };

            Label filterLabel = new Label();
            filterLabel.Text = "Filter:";
            filterLabel.AutoSize = true;

            FlowLayoutPanel filterBar = new FlowLayoutPanel();
            filterBar.Dock = DockStyle.Top;
            filterBar.AutoSize = true;
            filterBar.Controls.AddRange(new Control[] { filterLabel, mFilterColumn, mFilterValue, addButton, clearButton, mFilterCount });

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            // The left pane keeps its 250-pixel width when the window is resized, and the right
            // pane takes the change.
            split.FixedPanel = FixedPanel.Panel1;
            split.Panel1.Controls.Add(lists);
            split.Panel2.Controls.Add(tabs);
            // The bar is added after the tabs because docking lays out a collection from its last
            // control back: the bar takes its strip at the top first, and the tabs fill what
            // remains.
            split.Panel2.Controls.Add(filterBar);
            Controls.Add(split);
            split.SplitterDistance = 250;
        }

        /// <summary>
        /// The label is added after the filling control for the same reason, so the label takes the
        /// top strip and the control fills the rest.
        /// </summary>
        private static void AddWithLabel(Control parent, Control control, string text)
        {
            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Top;
            control.Dock = DockStyle.Fill;
            parent.Controls.Add(control);
            parent.Controls.Add(label);
        }

        private static void AddTab(TabControl tabs, Control control, string text)
        {
            TabPage page = new TabPage(text);
            page.Controls.Add(control);
            tabs.TabPages.Add(page);
        }

        #endregion

        //--------------------
        #region - Project -

        private void OnNewProject(object sender, EventArgs e)
        {
            // With -1 no profile is selected, so OnProfileSelected clears the file list and mTable
            // becomes an empty table.
            if (AskSave())
            {
                mProject = new Project();
                UpdateProfileList(-1);
            }
        }

        private void OnOpenProject(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = sProjectFilter;

            // The user may cancel either the save question or the file dialog; nothing changes
            // then.
            if (!AskSave() || dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(dialog.FileName);

                // GetElementsByTagName searches all descendants of the root, so the file must hold
                // exactly one Project element, at any depth.
                XmlNodeList projectNodes = document.DocumentElement.GetElementsByTagName("Project");

                if (projectNodes.Count != 1)
                {
                    throw new XmlException("Invalid XML (a project file holds one project)");
                }

                Project project = new Project();
                project.FromXmlNode(projectNodes[0]);
                XmlHelpers.FromXmlNode_Form(document.DocumentElement, this);

                foreach (Profile profile in project.Profiles)
                {
                    profile.TitleFormat = mTitleFormat;
                }

                // mProject is replaced only after the whole load has succeeded, so a failed open
                // keeps the current project; any exception is reported instead of thrown.
                mProject = project;
                // Selects the first profile, or none when the project is empty, because
                // UpdateProfileList clamps 0 to -1.
                UpdateProfileList(0);
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, "\"" + dialog.FileName + "\" is not a project: " + exception.Message, Globals.ToolName);
            }
        }

        // Saves the window and the project to a file that the user chooses; false when the user cancels
        private bool SaveProject()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = sProjectFilter;

            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return false;
            }

            XmlDocument document = new XmlDocument();
            // Writes the layout that OnOpenProject reads back: one root holding the window's node,
            // then the project's node.
            XmlElement root = document.CreateElement("FileProfileAnalyzer");
            document.AppendChild(root);
            root.AppendChild(XmlHelpers.ToXmlNode_Form(document, this));
            root.AppendChild(mProject.ToXmlNode(document));
            document.Save(dialog.FileName);

            return true;
        }

        // Asks whether to save a changed project first; false when the user cancels
        private bool AskSave()
        {
            if (!mProject.Changed)
            {
                return true;
            }

            // Yes saves, and the caller goes on only if the save dialog was confirmed; No goes on
            // without saving; Cancel, or closing the box, stops the caller.
            DialogResult result = MessageBox.Show(this, "The project has changed. Save it first?", Globals.ToolName, MessageBoxButtons.YesNoCancel);

            if (result == DialogResult.Yes)
            {
                return SaveProject();
            }

            return result == DialogResult.No;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // If the question is cancelled, the window stays open.
            if (!AskSave())
            {
                e.Cancel = true;
            }

            base.OnFormClosing(e);
        }

        private void OnAddProfile(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                AddProfiles(dialog.FileNames);
            }
        }

        // Adds the profiles of the files; a file that holds no profile or is in the project already is reported
        private void AddProfiles(string[] fileNames)
        {
            // Each file is tried on its own: a file that throws InvalidDataException or
            // InvalidOperationException is reported and the rest still load, while any other
            // exception propagates.
            foreach (string fileName in fileNames)
            {
                try
                {
                    Profile profile = new Profile();
                    profile.LoadData(fileName);
                    profile.TitleFormat = mTitleFormat;
                    mProject.AddProfile(profile);
                }
                catch (Exception exception) when (exception is InvalidDataException || exception is InvalidOperationException)
                {
                    MessageBox.Show(this, exception.Message, Globals.ToolName);
                }
            }

            // Selects the project's last profile, which is the last one added when any file
            // loaded.
            UpdateProfileList(mProject.Profiles.Count - 1);
        }

        private void OnRemoveProfile(object sender, EventArgs e)
        {
            if (mProfile != null)
            {
                // UpdateProfileList clamps the old index, so removing the last of three profiles
                // (index 2) selects index 1, and removing the only one selects nothing.
                mProject.RemoveProfile(mProfile);
                UpdateProfileList(mProfileList.SelectedIndex);
            }
        }

        private void OnTitleFormat(object sender, EventArgs e)
        {
            // Every item of the title format menu has this handler and a Tag holding its format.
            ToolStripMenuItem chosen = (ToolStripMenuItem)sender;
            mTitleFormat = (Profile.TitleFormatType)chosen.Tag;

            foreach (ToolStripMenuItem item in mTitleFormatMenu.DropDownItems)
            {
                item.Checked = (item == chosen);
            }

            foreach (Profile profile in mProject.Profiles)
            {
                profile.TitleFormat = mTitleFormat;
            }

            // The titles are listed again with the same index; the profile there is the same
            // object, so OnProfileSelected returns early and the views are not rebuilt.
            UpdateProfileList(mProfileList.SelectedIndex);
        }

        #endregion

        //--------------------
        #region - Views -

        // Lists the titles of the profiles and selects the one at the index, or the last
        private void UpdateProfileList(int selected)
        {
            // Clearing and refilling raise SelectedIndexChanged; mListing makes OnProfileSelected
            // ignore those events, and the call at the end handles the final selection once.
            mListing = true;
            mProfileList.Items.Clear();

            foreach (Profile profile in mProject.Profiles)
            {
                mProfileList.Items.Add(profile.Title);
            }

            // Math.Min keeps the index in range: an index past the end selects the last item, and
            // an empty list gives -1, which means no selection.
            mProfileList.SelectedIndex = Math.Min(selected, mProfileList.Items.Count - 1);
            mListing = false;

            OnProfileSelected();
        }

        private void OnProfileSelected()
        {
            if (mListing)
            {
                return;
            }

            int index = mProfileList.SelectedIndex;
            // -1 means no profile.
            Profile profile = (index >= 0) ? mProject.Profiles[index] : null;

            // Returning here keeps the chosen file and the shown table.
            if (profile == mProfile)
            {
                return;
            }

            mProfile = profile;

            // "All files", then the path of each table of the profile's paths
            mListing = true;
            mFileList.Items.Clear();

            if (mProfile != null)
            {
                mFileList.Items.Add("All files");

                foreach (Table pathTable in mProfile.PerPathTables)
                {
                    // The first row of each per-path table gives the path's device, archive and
                    // file, joined by blanks; Trim drops the blanks that empty parts leave at the
                    // ends.
                    Table.Row row = pathTable.Rows[0];
                    mFileList.Items.Add((row.GetString(Table.Row.DEVICE_INDEX) + " " + row.GetString(Table.Row.ARCHIVE_INDEX) + " " + row.GetString(Table.Row.FILE_INDEX)).Trim());
                }

                // This does no work while mListing is set; the OnFileSelected call below applies
                // it.
                mFileList.SelectedIndex = 0;
            }

            mListing = false;

            OnFileSelected();
        }

        private void OnFileSelected()
        {
            if (mListing)
            {
                return;
            }

            int index = mFileList.SelectedIndex;

            if (mProfile == null)
            {
                mTable = new Table();
            }
            else if (index <= 0)
            {
                // Item 0 is "All files", and -1, no file selected, also shows the whole table.
                mTable = mProfile.Table;
            }
            else
            {
                // Item i of the list is per-path table i - 1 because "All files" comes first: item
                // 2 shows PerPathTables[1].
                mTable = mProfile.PerPathTables[index - 1];
            }

            // The filter values are taken from the new table before the views are rebuilt.
            UpdateFilterValues();
            UpdateViews();
        }

        // Shows the table: its rows that pass the filters in the events list and the graph, its totals in the summary
        private void UpdateViews()
        {
            List<ListViewItem> items = new List<ListViewItem>();

            // Only rows that row.Filter accepts for the filter list are listed; Tag keeps the row,
            // so OnEventSelected and OnGraphClick can map an item back to it by reference.
            foreach (Table.Row row in mTable.Rows)
            {
                if (row.Filter(mGraphView.Filters))
                {
                    ListViewItem item = row.CreateListViewItem();
                    item.Tag = row;
                    items.Add(item);
                }
            }

            // BeginUpdate and EndUpdate hold off repainting while all the items are replaced at
            // once.
            mEventList.BeginUpdate();
            mEventList.Items.Clear();
            mEventList.Items.AddRange(items.ToArray());
            mEventList.EndUpdate();
            // The new items start unselected, so the old selection is dropped.
            mSelected = new Table();

            mSummaryText.Text = string.Empty;

            if (mProfile != null)
            {
                mSummaryText.Text = "File = " + mProfile.FileName + Environment.NewLine
                    + "Format = " + mProfile.DataFormat + Environment.NewLine + Environment.NewLine
                    + mTable.CreateTotalsSummaryString();
            }

            mFilterCount.Text = mGraphView.Filters.Count + " active";
            UpdateGraph();
        }

        private void OnEventSelected(object sender, EventArgs e)
        {
            mSelected = new Table();

            foreach (ListViewItem item in mEventList.SelectedItems)
            {
                mSelected.Rows.Add((Table.Row)item.Tag);
            }

            mGraphCanvas.Invalidate();
        }

        // Sizes the graph to its panel, which scrolls when the graph is taller, and repaints it
        private void UpdateGraph()
        {
            int width = mGraphPanel.Width;
            // GetHeight gives the graph's height for a width and the visible height.
            int height = mGraphView.Graph.GetHeight(width, mGraphPanel.Height);

            // A taller graph makes the panel show a vertical scroll bar, which takes width, so the
            // height is computed again for the narrower canvas: an 800-pixel panel lays the graph
            // out at 800 minus the scroll bar width.
            if (height > mGraphPanel.Height)
            {
                width -= SystemInformation.VerticalScrollBarWidth;
                height = mGraphView.Graph.GetHeight(width, mGraphPanel.Height);
            }

            // The canvas is never smaller than 1 by 1 pixel.
            mGraphCanvas.Size = new Size(Math.Max(width, 1), Math.Max(height, 1));
            mGraphCanvas.Invalidate();
        }

        // Selects and shows in the events list the row at the time clicked on
        private void OnGraphClick(object sender, MouseEventArgs e)
        {
            // Graph.GetTime maps the x position to a time, and GetRowOnTime takes the table's row
            // for that time; if the filters hid that row, no item matches and the list ends with
            // nothing selected. Changing the selection raises SelectedIndexChanged, so
            // OnEventSelected updates mSelected and the graph.
            Table.Row row = mTable.GetRowOnTime(mGraphView.Graph.GetTime(e.X));

            mEventList.SelectedItems.Clear();

            foreach (ListViewItem item in mEventList.Items)
            {
                if (item.Tag == row)
                {
                    item.Selected = true;
                    item.EnsureVisible();
                    break;
                }
            }
        }

        #endregion

        //--------------------
        #region - Filters -

        // The value choices of a text column are the strings of the shown table
        private void UpdateFilterValues()
        {
            // Number columns get no choices; their range is typed in.
            int column = mFilterColumn.SelectedIndex;

            mFilterValue.Items.Clear();

            if (IsTextColumn(column))
            {
                mFilterValue.Items.AddRange(mTable.GetUniqueStrings(column).ToArray());
            }
        }

        private static bool IsTextColumn(int column)
        {
            // The columns whose index lies from TAG_INDEX to FILE_INDEX inclusive hold strings;
            // all others hold numbers.
            return column >= Table.Row.TAG_INDEX && column <= Table.Row.FILE_INDEX;
        }

        // A text column takes the value as it is, a number column a range min-max
        private void OnAddFilter(object sender, EventArgs e)
        {
            int column = mFilterColumn.SelectedIndex;
            // Text is the typed value or the chosen item.
            string value = mFilterValue.Text;

            if (IsTextColumn(column))
            {
                mGraphView.Filters.Add(new Table.Row.StringFilter(value, column));
            }
            else
            {
                // The range splits at the first dash: "100-200" gives min 100 and max 200. Without
                // a dash, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException,
                // which is reported like a bad number, and no filter is added.
                int dash = value.IndexOf('-');

                try
                {
                    long min = Table.Row.Int64FromString(value.Substring(0, dash));
                    long max = Table.Row.Int64FromString(value.Substring(dash + 1));
                    mGraphView.Filters.Add(new Table.Row.RangeFilter(min, max, column));
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException || exception is ArgumentOutOfRangeException)
                {
                    MessageBox.Show(this, "\"" + value + "\" is not a range min-max", Globals.ToolName);
                    return;
                }
            }

            UpdateViews();
        }

        #endregion
    }
}
