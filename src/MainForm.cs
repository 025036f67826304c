/*
 * Filters WARNING and INFO messages from a set of report files against a user-edited tree of
 * regular expressions, and lists the messages that no enabled filter matches. When a watched file
 * changes and is non-empty, a watcher handler posts a custom window message, and WndProc reruns
 * ProcessAllReports on the form's thread. Each filter node keeps its pattern in ToolTipText and
 * its match count in Tag. The count is shown as a "(n) " label prefix, which is stripped before
 * saving. The filter text box edits the pattern of lastSelected, which is written back when the
 * selection changes, the box loses focus, the tab changes or the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace SimpleMessageFilter
{
	using Properties;

	public class MainForm : Form {
		/// <summary>
		/// The order of this array fixes the index i used by watchers.ReportFileName(i) and
		/// ProcessReport. ".syr" gets module and source tracking, and the entries listed in
		/// ProcessReport's first switch get continuation lines joined.
		/// </summary>
		private string[] extentions = {
			".syr", ".bld", "_map.map", ".par", ".twr", ".pwr", ".bgn"
		};

		/// <summary>
		/// Holds the project file name and the dirty flag; a trailing asterisk in the title mirrors
		/// the dirty flag.
		/// </summary>
		private Document document = new Document();
		private Watchers watchers;
		/// <summary>
		/// The node whose pattern is loaded in textBoxFilter, or null when none is loaded.
		/// </summary>
		private TreeNode lastSelected;

		public MainForm() {
			this.InitializeComponent();
			this.watchers = new Watchers(this.extentions);
			// Reading Handle here creates the window handle up front, so the watcher handler below
			// only posts a message and never touches controls itself.
			IntPtr hwnd = this.Handle;
			this.watchers.ItemChanged += (sender, e) => {
				FileInfo fi = new FileInfo(e.path);
				// A zero-length file triggers no refresh.
				if (fi.Length > 0) {
					PostMessage(hwnd, UM_PROCESSREPORT, 0, 0);
				}
			};
		}

		#region Windows Form Designer generated code
		private IContainer components;
		private TabControl tabControl1;
		private TabPage tabPageResult;
		private SplitContainer splitContainer1;
		private ListBox listBoxResult;
		private Button buttonBrowseReportFile;
		private Label label1;
		private TextBox textBoxReportFile;
		private TextBox textBox2;
		private OpenFileDialog openFileDialog1;
		private TabPage tabPageFilters;
		private SplitContainer splitContainer2;
		private Button buttonDeleteFilter;
		private Button buttonNewFilter;
		private TreeView treeView1;
		private TextBox textBoxFilter;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem newToolStripMenuItem;
		private ToolStripMenuItem deleteToolStripMenuItem;
		private ToolStripMenuItem indentToolStripMenuItem;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem newToolStripMenuItem1;
		private ToolStripMenuItem recentToolStripMenuItem;
		private ToolStripMenuItem openToolStripMenuItem;
		private ToolStripMenuItem saveToolStripMenuItem;
		private ToolStripMenuItem saveAsToolStripMenuItem;
		private SaveFileDialog saveFileDialog1;
		private OpenFileDialog openFileDialog2;
		private ContextMenuStrip contextMenuStrip2;
		private ToolStripMenuItem createFiltersFromSelectedToolStripMenuItem;
		private Button buttonIndent;
		private ToolStripMenuItem stayTopToolStripMenuItem;
		private Button button2;

		protected override void Dispose(bool disposing) {
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Tab index 0 is Result and index 1 is Filters, which tabControl1_SelectedIndexChanged
		/// relies on. The New, Delete and Indent buttons share their handlers with the tree's
		/// context menu items.
		/// </summary>
		private void InitializeComponent() {
			this.components = new Container();
			this.tabControl1 = new TabControl();
			this.tabPageResult = new TabPage();
			this.splitContainer1 = new SplitContainer();
			this.listBoxResult = new ListBox();
			this.contextMenuStrip2 = new ContextMenuStrip(this.components);
			this.createFiltersFromSelectedToolStripMenuItem = new ToolStripMenuItem();
			this.buttonBrowseReportFile = new Button();
			this.label1 = new Label();
			this.textBoxReportFile = new TextBox();
			this.textBox2 = new TextBox();
			this.tabPageFilters = new TabPage();
			this.splitContainer2 = new SplitContainer();
			this.buttonIndent = new Button();
			this.buttonDeleteFilter = new Button();
			this.buttonNewFilter = new Button();
			this.treeView1 = new TreeView();
			this.contextMenuStrip1 = new ContextMenuStrip(this.components);
			this.newToolStripMenuItem = new ToolStripMenuItem();
			this.deleteToolStripMenuItem = new ToolStripMenuItem();
			this.indentToolStripMenuItem = new ToolStripMenuItem();
			this.textBoxFilter = new TextBox();
			this.openFileDialog1 = new OpenFileDialog();
			this.menuStrip1 = new MenuStrip();
			this.newToolStripMenuItem1 = new ToolStripMenuItem();
			this.recentToolStripMenuItem = new ToolStripMenuItem();
			this.openToolStripMenuItem = new ToolStripMenuItem();
			this.saveToolStripMenuItem = new ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new ToolStripMenuItem();
			this.stayTopToolStripMenuItem = new ToolStripMenuItem();
			this.saveFileDialog1 = new SaveFileDialog();
			this.openFileDialog2 = new OpenFileDialog();
			this.button2 = new Button();
			this.tabControl1.SuspendLayout();
			this.tabPageResult.SuspendLayout();
			((ISupportInitialize) this.splitContainer1).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.contextMenuStrip2.SuspendLayout();
			this.tabPageFilters.SuspendLayout();
			((ISupportInitialize) this.splitContainer2).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			//
			// tabControl1
			//
			this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tabControl1.Controls.Add(this.tabPageResult);
			this.tabControl1.Controls.Add(this.tabPageFilters);
			this.tabControl1.Location = new Point(0, 29);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new Size(754, 420);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
			//
			// tabPageResult
			//
			this.tabPageResult.Controls.Add(this.splitContainer1);
			this.tabPageResult.Location = new Point(4, 22);
			this.tabPageResult.Name = "tabPageResult";
			this.tabPageResult.Padding = new Padding(3);
			this.tabPageResult.Size = new Size(746, 394);
			this.tabPageResult.TabIndex = 1;
			this.tabPageResult.Text = "Result";
			this.tabPageResult.UseVisualStyleBackColor = true;
			//
			// splitContainer1
			//
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Location = new Point(3, 3);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.listBoxResult);
			this.splitContainer1.Panel1.Controls.Add(this.buttonBrowseReportFile);
			this.splitContainer1.Panel1.Controls.Add(this.label1);
			this.splitContainer1.Panel1.Controls.Add(this.textBoxReportFile);
			this.splitContainer1.Panel2.Controls.Add(this.textBox2);
			this.splitContainer1.Size = new Size(740, 388);
			this.splitContainer1.SplitterDistance = 307;
			this.splitContainer1.SplitterWidth = 8;
			this.splitContainer1.TabIndex = 0;
			//
			// listBoxResult
			//
			this.listBoxResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listBoxResult.ContextMenuStrip = this.contextMenuStrip2;
			this.listBoxResult.FormattingEnabled = true;
			this.listBoxResult.ItemHeight = 12;
			this.listBoxResult.Location = new Point(4, 36);
			this.listBoxResult.Name = "listBoxResult";
			this.listBoxResult.SelectionMode = SelectionMode.MultiExtended;
			this.listBoxResult.Size = new Size(733, 268);
			this.listBoxResult.TabIndex = 18;
			this.listBoxResult.MouseDoubleClick += new MouseEventHandler(this.listBoxResult_MouseDoubleClick);
			this.listBoxResult.MouseMove += new MouseEventHandler(this.listBoxResult_MouseMove);
			//
			// contextMenuStrip2
			//
			this.contextMenuStrip2.Items.AddRange(new ToolStripItem[] {
				this.createFiltersFromSelectedToolStripMenuItem});
			this.contextMenuStrip2.Name = "contextMenuStrip2";
			this.contextMenuStrip2.Size = new Size(252, 26);
			//
			// createFiltersFromSelectedToolStripMenuItem
			//
			this.createFiltersFromSelectedToolStripMenuItem.Name = "createFiltersFromSelectedToolStripMenuItem";
			this.createFiltersFromSelectedToolStripMenuItem.Size = new Size(251, 22);
			this.createFiltersFromSelectedToolStripMenuItem.Text = "Create Filter(s) from Selected";
			this.createFiltersFromSelectedToolStripMenuItem.Click += new EventHandler(this.createFiltersFromSelectedToolStripMenuItem_Click);
			//
			// buttonBrowseReportFile
			//
			this.buttonBrowseReportFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonBrowseReportFile.Location = new Point(617, 7);
			this.buttonBrowseReportFile.Name = "buttonBrowseReportFile";
			this.buttonBrowseReportFile.Size = new Size(23, 23);
			this.buttonBrowseReportFile.TabIndex = 17;
			this.buttonBrowseReportFile.Text = "...";
			this.buttonBrowseReportFile.UseVisualStyleBackColor = true;
			this.buttonBrowseReportFile.Click += new EventHandler(this.buttonBrowseReportFile_Click);
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new Size(43, 12);
			this.label1.TabIndex = 16;
			this.label1.Text = ".syr file";
			//
			// textBoxReportFile
			//
			this.textBoxReportFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxReportFile.Location = new Point(66, 9);
			this.textBoxReportFile.Name = "textBoxReportFile";
			this.textBoxReportFile.Size = new Size(545, 19);
			this.textBoxReportFile.TabIndex = 15;
			this.textBoxReportFile.KeyPress += new KeyPressEventHandler(this.textBoxReportFile_KeyPress);
			//
			// textBox2
			//
			this.textBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox2.BorderStyle = BorderStyle.None;
			this.textBox2.Location = new Point(0, 3);
			this.textBox2.Multiline = true;
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new Size(740, 54);
			this.textBox2.TabIndex = 20;
			//
			// tabPageFilters
			//
			this.tabPageFilters.Controls.Add(this.splitContainer2);
			this.tabPageFilters.Location = new Point(4, 22);
			this.tabPageFilters.Name = "tabPageFilters";
			this.tabPageFilters.Padding = new Padding(3);
			this.tabPageFilters.Size = new Size(746, 394);
			this.tabPageFilters.TabIndex = 2;
			this.tabPageFilters.Text = "Filters";
			this.tabPageFilters.UseVisualStyleBackColor = true;
			//
			// splitContainer2
			//
			this.splitContainer2.Dock = DockStyle.Fill;
			this.splitContainer2.Location = new Point(3, 3);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = Orientation.Horizontal;
			this.splitContainer2.Panel1.Controls.Add(this.button2);
			this.splitContainer2.Panel1.Controls.Add(this.buttonIndent);
			this.splitContainer2.Panel1.Controls.Add(this.buttonDeleteFilter);
			this.splitContainer2.Panel1.Controls.Add(this.buttonNewFilter);
			this.splitContainer2.Panel1.Controls.Add(this.treeView1);
			this.splitContainer2.Panel2.Controls.Add(this.textBoxFilter);
			this.splitContainer2.Size = new Size(740, 388);
			this.splitContainer2.SplitterDistance = 228;
			this.splitContainer2.SplitterWidth = 8;
			this.splitContainer2.TabIndex = 0;
			//
			// buttonIndent
			//
			this.buttonIndent.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonIndent.Location = new Point(674, 64);
			this.buttonIndent.Name = "buttonIndent";
			this.buttonIndent.Size = new Size(60, 23);
			this.buttonIndent.TabIndex = 7;
			this.buttonIndent.Text = "Indent";
			this.buttonIndent.UseVisualStyleBackColor = true;
			this.buttonIndent.Click += new EventHandler(this.buttonIndent_Click);
			//
			// buttonDeleteFilter
			//
			this.buttonDeleteFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonDeleteFilter.Location = new Point(674, 35);
			this.buttonDeleteFilter.Name = "buttonDeleteFilter";
			this.buttonDeleteFilter.Size = new Size(60, 23);
			this.buttonDeleteFilter.TabIndex = 6;
			this.buttonDeleteFilter.Text = "Delete";
			this.buttonDeleteFilter.UseVisualStyleBackColor = true;
			this.buttonDeleteFilter.Click += new EventHandler(this.bFilterDelete_Click);
			//
			// buttonNewFilter
			//
			this.buttonNewFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonNewFilter.Location = new Point(674, 6);
			this.buttonNewFilter.Name = "buttonNewFilter";
			this.buttonNewFilter.Size = new Size(60, 23);
			this.buttonNewFilter.TabIndex = 2;
			this.buttonNewFilter.Text = "New";
			this.buttonNewFilter.UseVisualStyleBackColor = true;
			this.buttonNewFilter.Click += new EventHandler(this.bFilterNew_Click);
			//
			// treeView1
			//
			this.treeView1.AllowDrop = true;
			this.treeView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.treeView1.CheckBoxes = true;
			this.treeView1.ContextMenuStrip = this.contextMenuStrip1;
			this.treeView1.FullRowSelect = true;
			this.treeView1.HideSelection = false;
			this.treeView1.LabelEdit = true;
			this.treeView1.Location = new Point(4, 3);
			this.treeView1.Name = "treeView1";
			this.treeView1.ShowNodeToolTips = true;
			this.treeView1.Size = new Size(664, 222);
			this.treeView1.TabIndex = 1;
			this.treeView1.BeforeLabelEdit += new NodeLabelEditEventHandler(this.treeView1_BeforeLabelEdit);
			this.treeView1.AfterLabelEdit += new NodeLabelEditEventHandler(this.treeView1_AfterLabelEdit);
			this.treeView1.ItemDrag += new ItemDragEventHandler(this.treeView1_ItemDrag);
			this.treeView1.BeforeSelect += new TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
			this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.DragDrop += new DragEventHandler(this.treeView1_DragDrop);
			this.treeView1.DragOver += new DragEventHandler(this.treeView1_DragOver);
			//
			// contextMenuStrip1
			//
			this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
				this.newToolStripMenuItem,
				this.deleteToolStripMenuItem,
				this.indentToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new Size(184, 92);
			//
			// newToolStripMenuItem
			//
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.ShortcutKeys = Keys.Insert;
			this.newToolStripMenuItem.Size = new Size(181, 22);
			this.newToolStripMenuItem.Text = "New";
			this.newToolStripMenuItem.Click += new EventHandler(this.bFilterNew_Click);
			//
			// deleteToolStripMenuItem
			//
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.ShortcutKeys = Keys.Delete;
			this.deleteToolStripMenuItem.Size = new Size(181, 22);
			this.deleteToolStripMenuItem.Text = "Delete";
			this.deleteToolStripMenuItem.Click += new EventHandler(this.bFilterDelete_Click);
			//
			// indentToolStripMenuItem
			//
			this.indentToolStripMenuItem.Name = "indentToolStripMenuItem";
			this.indentToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.Right;
			this.indentToolStripMenuItem.Size = new Size(183, 22);
			this.indentToolStripMenuItem.Text = "Indent";
			this.indentToolStripMenuItem.Click += new EventHandler(this.buttonIndent_Click);
			//
			// textBoxFilter
			//
			this.textBoxFilter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxFilter.Location = new Point(0, 3);
			this.textBoxFilter.Multiline = true;
			this.textBoxFilter.Name = "textBoxFilter";
			this.textBoxFilter.Size = new Size(740, 133);
			this.textBoxFilter.TabIndex = 0;
			this.textBoxFilter.KeyDown += new KeyEventHandler(this.textBoxFilter_KeyDown);
			this.textBoxFilter.KeyPress += new KeyPressEventHandler(this.textBoxFilter_KeyPress);
			this.textBoxFilter.Leave += new EventHandler(this.textBoxFilter_Leave);
			//
			// openFileDialog1
			//
			this.openFileDialog1.DefaultExt = "syr";
			this.openFileDialog1.FileName = "openFileDialog1";
			this.openFileDialog1.Filter = "Synthesis Report File (*.syr)|*.syr";
			this.openFileDialog1.Title = "Open Synthesis Report File";
			//
			// menuStrip1
			//
			this.menuStrip1.Items.AddRange(new ToolStripItem[] {
				this.newToolStripMenuItem1,
				this.recentToolStripMenuItem,
				this.openToolStripMenuItem,
				this.saveToolStripMenuItem,
				this.saveAsToolStripMenuItem,
				this.stayTopToolStripMenuItem});
			this.menuStrip1.Location = new Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new Size(754, 26);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "menuStrip1";
			//
			// newToolStripMenuItem1
			//
			this.newToolStripMenuItem1.Name = "newToolStripMenuItem1";
			this.newToolStripMenuItem1.ShortcutKeys = Keys.Control | Keys.N;
			this.newToolStripMenuItem1.Size = new Size(46, 22);
			this.newToolStripMenuItem1.Text = "&New";
			this.newToolStripMenuItem1.Click += new EventHandler(this.newToolStripMenuItem1_Click);
			//
			// recentToolStripMenuItem
			//
			this.recentToolStripMenuItem.Name = "recentToolStripMenuItem";
			this.recentToolStripMenuItem.Size = new Size(60, 22);
			this.recentToolStripMenuItem.Text = "&Recent";
			this.recentToolStripMenuItem.DropDownOpening += new EventHandler(this.recentToolStripMenuItem_DropDownOpening);
			//
			// openToolStripMenuItem
			//
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.O;
			this.openToolStripMenuItem.Size = new Size(62, 22);
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
			//
			// saveToolStripMenuItem
			//
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.S;
			this.saveToolStripMenuItem.Size = new Size(49, 22);
			this.saveToolStripMenuItem.Text = "&Save";
			this.saveToolStripMenuItem.Click += new EventHandler(this.saveToolStripMenuItem_Click);
			//
			// saveAsToolStripMenuItem
			//
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.Shift | Keys.S;
			this.saveAsToolStripMenuItem.Size = new Size(79, 22);
			this.saveAsToolStripMenuItem.Text = "Save &As...";
			this.saveAsToolStripMenuItem.Click += new EventHandler(this.saveAsToolStripMenuItem_Click);
			//
			// stayTopToolStripMenuItem
			//
			this.stayTopToolStripMenuItem.CheckOnClick = true;
			this.stayTopToolStripMenuItem.Name = "stayTopToolStripMenuItem";
			this.stayTopToolStripMenuItem.Size = new Size(72, 22);
			this.stayTopToolStripMenuItem.Text = "Stay &Top";
			this.stayTopToolStripMenuItem.Click += new EventHandler(this.stayTopToolStripMenuItem_Click);
			//
			// saveFileDialog1
			//
			this.saveFileDialog1.DefaultExt = "filter";
			this.saveFileDialog1.FileName = "*.filter";
			this.saveFileDialog1.Filter = "Filter Setting (*.filter)|*.filter";
			this.saveFileDialog1.Title = "Save Filter Setting";
			//
			// openFileDialog2
			//
			this.openFileDialog2.DefaultExt = "filter";
			this.openFileDialog2.FileName = "*.filter";
			this.openFileDialog2.Filter = "Filter Setting File (*.filter)|*.filter";
			this.openFileDialog2.Title = "Open Filter Setting File";
			//
			// button2
			//
			this.button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.button2.Location = new Point(674, 138);
			this.button2.Name = "button2";
			this.button2.Size = new Size(60, 36);
			this.button2.TabIndex = 8;
			this.button2.Text = "Search Invalid";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new EventHandler(this.button2_Click);
			//
			// MainForm
			//
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(754, 449);
			this.Controls.Add(this.menuStrip1);
			this.Controls.Add(this.tabControl1);
			this.Name = "MainForm";
			this.Text = "Form1";
			this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
			this.Load += new EventHandler(this.MainForm_Load);
			this.tabControl1.ResumeLayout(false);
			this.tabPageResult.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((ISupportInitialize) this.splitContainer1).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.contextMenuStrip2.ResumeLayout(false);
			this.tabPageFilters.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.Panel2.PerformLayout();
			((ISupportInitialize) this.splitContainer2).EndInit();
			this.splitContainer2.ResumeLayout(false);
			this.contextMenuStrip1.ResumeLayout(false);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region PostMessage
		public const int WM_USER = 0x400;
		/// <summary>
		/// A private message number in the range starting at WM_USER, so it cannot be mistaken for
		/// a system message.
		/// </summary>
		public const int UM_PROCESSREPORT = WM_USER + 0xC0;

		[DllImport("user32.dll", CharSet=CharSet.Unicode)]
		public static extern bool PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		/// <summary>
		/// The report message is consumed here and not passed to the base procedure.
		/// </summary>
		protected override void WndProc(ref Message m) {
			if (m.Msg == UM_PROCESSREPORT) {
				this.ProcessAllReports();
				return;
			}
			base.WndProc(ref m);
		}
		#endregion

		#region From loaded to closed
		/// <summary>
		/// Zero or empty stored values mean nothing was saved yet, so the designer layout is kept;
		/// the most recent project is then opened.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e) {
			Settings s = Settings.Default;
			s.Reload();
			if (!s.MainFormBounds.IsEmpty)
				this.Bounds = s.MainFormBounds;
			if (s.Spritter1Distance != 0)
				this.splitContainer1.SplitterDistance = s.Spritter1Distance;
			if (s.Spritter2Distance != 0)
				this.splitContainer2.SplitterDistance = s.Spritter2Distance;
			this.SetTopMost(s.TopMost);
			this.OpenMostRecent();
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
			// Any pending edit in the filter box is stored first, so it counts toward the dirty
			// check below; if the user cancels the save prompt, the form stays open.
			this.StoreFilterText();
			if (!this.CheckSaveData()) {
				e.Cancel = true;
				return;
			}
			Settings s = Settings.Default;
			s.Spritter1Distance = this.splitContainer1.SplitterDistance;
			s.Spritter2Distance = this.splitContainer2.SplitterDistance;
			s.MainFormBounds = this.Bounds;
			s.TopMost = this.TopMost;
			s.Save();
		}
		#endregion

		#region Menu click - New/Open/Save/SaveAs
		private void OpenMostRecent() {
			// cleanup RecentProjects
			RecentProjects.RemoveInvalidItems();
			// Invalid entries are removed first, so MostRecent names a project that is still
			// listed.
			if (RecentProjects.Count > 0)
				this.OpenDocument(RecentProjects.MostRecent);
		}

		private void UpdateRecentList(string name) {
			RecentProjects.Update(name);
			// Setting the title to the bare file name also drops any asterisk, so Save calls this
			// after RemoveDirty.
			this.Text = Path.GetFileName(this.document.FileName);
		}

		private void MarkDirty() {
			// The asterisk is added only on the clean-to-dirty transition, so the title never gets
			// two.
			if (!this.document.Dirty) {
				this.Text += "*";
				this.document.Dirty = true;
			}
		}

		private void RemoveDirty() {
			if (this.document.Dirty) {
				this.Text = Regex.Replace(this.Text, @"\*$", "");
				this.document.Dirty = false;
			}
		}

		private void NewDocument() {
			if (!this.CheckSaveData())
				return;
			this.document.FileName = "";
			// Watcher events are stopped before the lists are cleared, so a file change cannot
			// refill them for the new, empty project.
			this.watchers.EnableRaisingEvents = false;
			this.textBoxReportFile.Text = "noname.syr";
			this.treeView1.Nodes.Clear();
			this.lastSelected = null;
			this.listBoxResult.Items.Clear();
			this.textBox2.Text = "";
			this.textBoxFilter.Text = "";
		}

		private void OpenDocument(string name) {
			if (!this.CheckSaveData())
				return;
			string rn = this.textBoxReportFile.Text;
			// rn passes the current report path in and receives the one Load settles on. On
			// success the watcher is repointed and the reports are reprocessed; on failure nothing
			// changes.
			if (this.document.Load(name, ref rn, this.treeView1.Nodes)) {
				this.textBoxReportFile.Text = rn;
				this.ReportFileNameUpdate();
				this.UpdateRecentList(this.document.FileName);
			}
		}

		/// <summary>
		/// Returns true when it is fine to discard the current data. Yes saves and returns false if
		/// Save As is cancelled; No clears the dirty flag so later checks pass; Cancel returns
		/// false.
		/// </summary>
		private bool CheckSaveData() {
			if (!this.document.Dirty)
				return true;
			switch (MessageBox.Show("Save current data?", "Query",
					MessageBoxButtons.YesNoCancel)) {
			case DialogResult.Yes:
				return this.SaveOrSaveAs();
			case DialogResult.No:
				this.RemoveDirty();
				return true;
			case DialogResult.Cancel:
				return false;
			default:
				return false;
			}
		}

		private bool SaveOrSaveAs() {
			// An empty file name means the project was never saved, so the user is asked for one.
			return (this.document.FileName == "") ?
				this.SaveAs() : this.Save();
		}

		private bool SaveAs() {
			this.saveFileDialog1.FileName = this.document.FileName;
			return (this.saveFileDialog1.ShowDialog() == DialogResult.OK) ?
				this.Save(this.saveFileDialog1.FileName) : false;
		}

		private bool Save(string name = "") {
			// Count prefixes are stripped so they are not written to the file; AddMatchCounts
			// restores them when reports are rerun or the Filters tab is shown.
			this.RemoveMatchCounts();
			this.document.Save(name, this.watchers.Path, this.treeView1.Nodes);
			this.RemoveDirty();
			this.UpdateRecentList(this.document.FileName);
			return true;
		}

		private void newToolStripMenuItem1_Click(object sender, EventArgs e) {
			this.NewDocument();
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e) {
			if (this.openFileDialog2.ShowDialog() != DialogResult.OK)
				return;
			this.OpenDocument(this.openFileDialog2.FileName);
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e) {
			this.SaveOrSaveAs();
		}

		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e) {
			this.SaveAs();
		}

		private void recentToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
			this.recentToolStripMenuItem.DropDownItems.Clear();
			// The list is rebuilt each time the menu opens. Since C# 5 the foreach variable is
			// fresh on each pass, so each lambda opens its own path.
			foreach (string project in RecentProjects.Projects) {
				this.recentToolStripMenuItem.DropDownItems
					.Add(project).Click += (ss, ee) => {
						this.OpenDocument(project);
					};
			}
		}
		#endregion

		#region Filter TreeView Manipulation
		private void bFilterNew_Click(object sender, EventArgs e) {
			TreeNode n = this.treeView1.SelectedNode;
			// The new node goes right after the selected node among its siblings, or at the end of
			// the root list when nothing is selected. It starts checked, so it is enabled, and
			// opens for renaming.
			TreeNode newNode = (n == null) ?
				this.treeView1.Nodes.Add("item") :
				(n.Parent == null) ?
					this.treeView1.Nodes.Insert(n.Index + 1, "item") :
					n.Parent.Nodes.Insert(n.Index + 1, "item");
			newNode.Checked = true;
			this.treeView1.SelectedNode = newNode;
			newNode.BeginEdit();
			this.MarkDirty();
		}

		private void bFilterDelete_Click(object sender, EventArgs e) {
			TreeNode n = this.treeView1.SelectedNode;
			if (n == null) {
				// Beeps when there is nothing to delete.
				MessageBeep(0);
				return;
			}
			else if (n.Nodes.Count > 0) {
				switch (MessageBox.Show("Delete children, too?", "Query",
						MessageBoxButtons.YesNoCancel)) {
				case DialogResult.Yes:
					n.Remove();
					break;
				case DialogResult.No:
					TreeNode p = n.Parent;
					// When children are kept, each one is inserted at n's current index, which
					// moves n down by one each time, so the children keep their order and stay
					// ahead of n, which is then removed.
					while (n.Nodes.Count > 0) {
						TreeNode n2 = n.Nodes[0];
						n2.Remove();
						if (p == null)
							this.treeView1.Nodes.Insert(n.Index, n2);
						else
							p.Nodes.Insert(n.Index, n2);
					}
					n.Remove();
					break;
				case DialogResult.Cancel:
					return;
				}
			}
			else
				n.Remove();
			this.MarkDirty();
		}

		private void treeView1_ItemDrag(object sender, ItemDragEventArgs e) {
			TreeView tv = (TreeView) sender;
			tv.SelectedNode = (TreeNode) e.Item;
			tv.Focus();
			// DoDragDrop returns after the drop. With Move, DragDrop has already inserted a clone,
			// so the original goes here; with Copy, both stay.
			DragDropEffects effect = tv.DoDragDrop(e.Item, DragDropEffects.All);
			if ((effect & DragDropEffects.Move) == DragDropEffects.Move) {
				// The dragged node itself is removed, wherever it stands in the tree.
				((TreeNode) e.Item).Remove();
				this.MarkDirty();
			}
		}

		private void treeView1_DragOver(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(typeof(TreeNode))) {
				// Bit 8 of KeyState is the Ctrl key, so a Ctrl-drag copies when copying is
				// allowed.
				if ((e.KeyState & 8) == 8 &&
				     (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) {
				    e.Effect = DragDropEffects.Copy;
				} else if ((e.AllowedEffect & DragDropEffects.Move)== DragDropEffects.Move) {
				    e.Effect = DragDropEffects.Move;
				} else {
				    e.Effect = DragDropEffects.None;
				}
			} else {
				e.Effect = DragDropEffects.None;
			}
			if (e.Effect != DragDropEffects.None) {
			    TreeView tv = (TreeView) sender;
			    Point mpt = tv.PointToClient(new Point(e.X, e.Y));
			    TreeNode dest = tv.GetNodeAt(mpt);
			    TreeNode src = (TreeNode) e.Data.GetData(typeof(TreeNode));
				// A node cannot be dropped on itself or on any of its descendants, since it would
				// become its own ancestor.
				if (dest == null || dest == src || IsChildNode(src, dest)) {
					e.Effect = DragDropEffects.None;
					return;
				}
				Rectangle rc = dest.Bounds;
				// The row is shrunk by a third of the item height at top and bottom. With
				// ItemHeight 18, 6 px go from each side, leaving a 6 px middle band that means
				// drop as child; above or below it means insert before or after.
				rc.Inflate(0, -tv.ItemHeight  / 3);
				if (rc.Contains(mpt)) {
					if(!dest.IsSelected)
						tv.SelectedNode = dest;
				} else {
					// Clearing the selection shows that the drop point lies between rows, not on a
					// node.
					tv.SelectedNode = null;
					if (mpt.Y < (rc.Top + rc.Bottom) / 2) {
						// Inserting just before the node that src already precedes, or just after
						// the node it follows, would leave the order unchanged, so the drop is
						// refused.
						if (dest == src || dest.PrevNode == src) {
							e.Effect = DragDropEffects.None;
							return;
						}
					} else {
						if (dest == src || dest.NextNode == src) {
							e.Effect = DragDropEffects.None;
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same zones as DragOver and always inserts a clone, children included; ItemDrag
		/// removes the original when the effect is Move.
		/// </summary>
		private void treeView1_DragDrop(object sender, DragEventArgs e) {
		    if (e.Data.GetDataPresent(typeof(TreeNode))) {
				TreeView tv = (TreeView) sender;
			    TreeNode src = (TreeNode) e.Data.GetData(typeof(TreeNode));
			    Point mpt = tv.PointToClient(new Point(e.X, e.Y));
			    TreeNode dest = tv.GetNodeAt(mpt);
				if (dest == null || dest == src || IsChildNode(src, dest)) {
					e.Effect = DragDropEffects.None;
					return;
				}
				Rectangle rc = dest.Bounds;
				rc.Inflate(0, -tv.ItemHeight  / 3);
				if (rc.Contains(mpt)) {
					TreeNode newnode = (TreeNode) src.Clone();
					dest.Nodes.Add(newnode);
					dest.Expand();
					tv.SelectedNode = newnode;
				} else {
					if (mpt.Y < (rc.Top + rc.Bottom) / 2) {
						if (dest == src || dest.PrevNode == src) {
							e.Effect = DragDropEffects.None;
							return;
						}
						TreeNode newnode = (TreeNode) src.Clone();
						if (dest.Parent == null)
							tv.Nodes.Insert(dest.Index, newnode);
						else
							dest.Parent.Nodes.Insert(dest.Index, newnode);
						tv.SelectedNode = newnode;
					} else {
						if (dest == src || dest.NextNode == src) {
							e.Effect = DragDropEffects.None;
							return;
						}
						TreeNode newnode = (TreeNode) src.Clone();
						if (dest.Parent == null)
							tv.Nodes.Insert(dest.Index + 1, newnode);
						else
							dest.Parent.Nodes.Insert(dest.Index + 1, newnode);
						tv.SelectedNode = newnode;
					}
				}
				this.MarkDirty();
		    } else
		        e.Effect = DragDropEffects.None;
		}

		private static bool IsChildNode(TreeNode parent, TreeNode child) {
			// Walks up from child, so true means parent is any ancestor, not only the direct
			// parent.
			return (child.Parent == parent) ? true :
					(child.Parent == null) ? false :
					IsChildNode(parent, child.Parent);
		}

		private void buttonIndent_Click(object sender, EventArgs e) {
			if (this.treeView1.SelectedNode == null)
				return;
			TreeNode n = this.treeView1.SelectedNode;
			TreeNode p = n.PrevNode;
			// The following visible node is captured before the move and selected afterwards; if
			// there is none, the selection is cleared.
			TreeNode after = n.NextVisibleNode;
			// A first child has no previous sibling to become its parent, so nothing happens.
			if (p == null)
				return;
			n.Remove();
			p.Nodes.Add(n);
			p.Expand();
			this.treeView1.SelectedNode = after;
			this.MarkDirty();
		}

		private void treeView1_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e) {
			// The Delete shortcut is taken off during label editing, so the key edits text and
			// does not delete the node.
			this.deleteToolStripMenuItem.ShortcutKeys = Keys.None;
		}

		private void treeView1_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
			this.deleteToolStripMenuItem.ShortcutKeys = Keys.Delete;
			// A cancelled edit gives no label and changes nothing.
			if (e.Label != null)
				this.MarkDirty();
		}
		#endregion

		#region Filter Manipulation
		private void LoadFilterText(TreeNode node) {
			this.textBoxFilter.Text = node.ToolTipText;
			this.lastSelected = node;
		}

		private void StoreFilterText() {
			if (this.lastSelected != null &&
					this.lastSelected.ToolTipText != this.textBoxFilter.Text) {
				this.lastSelected.ToolTipText = this.textBoxFilter.Text;
				this.MarkDirty();
			}
		}

		private void CancelFilterText(KeyPressEventArgs e) {
			// Escape with unsaved changes asks whether to restore the stored pattern.
			if (this.lastSelected != null &&
					e.KeyChar == (char) Keys.Escape &&
					this.textBoxFilter.Text != this.lastSelected.ToolTipText) {
				if (MessageBox.Show("Cancel editing?", "Question", MessageBoxButtons.YesNo)
						== DialogResult.Yes)
					this.textBoxFilter.Text = this.lastSelected.ToolTipText;
			}
		}
		#endregion

		#region Event from Tree and Textbox of Filter
		private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
			// BeforeSelect stores the old node's text before AfterSelect loads the new node and
			// moves lastSelected; reversing these would write the text to the wrong node.
			this.StoreFilterText();
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e) {
			this.LoadFilterText(e.Node);
		}

		private void textBoxFilter_KeyPress(object sender, KeyPressEventArgs e) {
			this.CancelFilterText(e);
		}

		private void textBoxFilter_Leave(object sender, EventArgs e) {
			this.StoreFilterText();
		}

		private void textBoxFilter_KeyDown(object sender, KeyEventArgs e) {
			if (e.Control && e.KeyCode == Keys.A) {
				this.textBoxFilter.SelectAll();
			}
		}
		#endregion

		#region Event from TextBox of Result File
		private void textBoxReportFile_KeyPress(object sender, KeyPressEventArgs e) {
			// Enter applies a typed path.
			if (e.KeyChar == '\r')
				this.ReportFileNameUpdate();
		}
		#endregion

		#region Event from Button - Browse Result File
		private void buttonBrowseReportFile_Click(object sender, EventArgs e) {
			this.openFileDialog1.FileName = this.textBoxReportFile.Text;
			if (this.openFileDialog1.ShowDialog() == DialogResult.Cancel)
				return;
			this.textBoxReportFile.Text = this.openFileDialog1.FileName;
			this.ReportFileNameUpdate();
		}
		#endregion

		#region Set updated report file to Watcher and display updated contents
		private void ReportFileNameUpdate() {
			this.watchers.EnableRaisingEvents = false;
			this.watchers.Path = this.textBoxReportFile.Text;
			// The box then shows whatever path the watcher reports back; ProcessAllReports
			// re-enables events.
			this.textBoxReportFile.Text = this.watchers.Path;
			this.ProcessAllReports();
		}
		#endregion

		#region Match Counts
		private void ClearMatchCounts(TreeNodeCollection nodes = null) {
			if (nodes == null)
				nodes = this.treeView1.Nodes;
			foreach (TreeNode n in nodes) {
				// Every Tag becomes an int 0, which NodesMatches depends on when it casts and
				// increments.
				n.Tag = 0;
				this.ClearMatchCounts(n.Nodes);
			}
		}

		private void AddMatchCounts(TreeNodeCollection nodes = null) {
			if (nodes == null)
				nodes = this.treeView1.Nodes;
			foreach (TreeNode n in nodes) {
				// Any run of existing "(n)" prefixes is stripped before the current count is
				// added; for example, "(3) (2) foo" with Tag 5 becomes "(5) foo", and a null Tag
				// gives no prefix.
				n.Text = (n.Tag == null ? "" : "(" + n.Tag + ") ") +
						Regex.Replace(n.Text, @"^(\s*\(\d+\)\s*)*", "");
				this.AddMatchCounts(n.Nodes);
			}
		}

		private void RemoveMatchCounts(TreeNodeCollection nodes = null) {
			if (nodes == null)
				nodes = this.treeView1.Nodes;
			foreach (TreeNode n in nodes) {
				// Strips only a single "(n) " prefix of the exact form AddMatchCounts writes.
				n.Text = Regex.Replace(n.Text, @"^\(\d+\) ", "");
				this.RemoveMatchCounts(n.Nodes);
			}
		}
		#endregion

		#region Result List Events
		private void listBoxResult_MouseMove(object sender, MouseEventArgs e) {
			// The row under the pointer is Y divided by item height plus TopIndex; for example, Y
			// 30, height 12 and TopIndex 10 give row 12. Its full text is shown below the list.
			int idx = e.Y / this.listBoxResult.ItemHeight + this.listBoxResult.TopIndex;
			if (0 <= idx && idx < this.listBoxResult.Items.Count)
				this.textBox2.Text = this.listBoxResult.Items[idx].ToString();
		}

		private void listBoxResult_MouseDoubleClick(object sender, MouseEventArgs e) {
			this.CreateFiltersFromSelectedItems();
		}

		private void createFiltersFromSelectedToolStripMenuItem_Click(object sender, EventArgs e) {
			this.CreateFiltersFromSelectedItems();
		}

		private void CreateFiltersFromSelectedItems() {
			if (this.listBoxResult.SelectedItems.Count == 0)
				return;
			TreeNode created = null;
			// Each selected line becomes a new root filter; the last one is selected and the
			// Filters tab is shown.
			foreach (object item in this.listBoxResult.SelectedItems) {
				created = this.CreateAFilterFromItem(item);
			}
			this.treeView1.SelectedNode = created;
			this.tabControl1.SelectedTab = this.tabPageFilters;
			this.MarkDirty();
		}

		private TreeNode CreateAFilterFromItem(object item) {
			// The name joins the leading "a:b:digits" part and every <...> part with spaces; for
			// example, "WARNING:Abc:12 - x <p> y <q>" gives "WARNING:Abc:12 <p> <q>".
			MatchCollection words = Regex.Matches(
				item.ToString(),
				@"^[^:]+:[^:]+:\d+|<[^>]+>");
			string name = "";
			foreach (Match w in words) {
				if (name != "")
					name += " ";
				name += w.Groups[0].Value;
			}
			TreeNode n = this.treeView1.Nodes.Add(name);
			// The line is anchored and escaped. Regex.Escape turns spaces into "\ ", which are put
			// back as plain spaces.
			string line = "^" +
					Regex.Escape(item.ToString()).Replace("\\ ", " ") +
					"$";
			line = Regex.Replace(line, @"line \d+", @"line \d+");
			n.ToolTipText = line;
			n.Checked = true;
			return n;
		}
		#endregion

		#region TabControl Changed
		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e) {
			// Showing Result reruns all reports; showing Filters refreshes the count prefixes.
			switch (tabControl1.SelectedIndex) {
			case 0:
				this.ReportFileNameUpdate();
				break;
			case 1:
				this.AddMatchCounts();
				break;
			}
			this.StoreFilterText();
		}
		#endregion

		#region Reports
		private void ClearReports() {
			listBoxResult.Items.Clear();
		}

		private void ProcessAllReports() {
			// Events stay off while files are read, so no change notice can start a second run;
			// counts are zeroed before matching and shown after.
			this.watchers.EnableRaisingEvents = false;
			this.ClearReports();
			this.ClearMatchCounts();
			for (int i = 0; i < this.extentions.Length; ++i) {
				this.ProcessReport(i, this.watchers.ReportFileName(i));
			}
			this.AddMatchCounts();
			this.watchers.EnableRaisingEvents = true;
		}

		private void ProcessReport(int i, string reportFileName) {
			if (!File.Exists(reportFileName))
				return;

			// A header row names each report file that exists.
			listBoxResult.Items.Add("---- " + Path.GetFileName(reportFileName));
			try {
				string module = "";
				string source = "";
				using (StreamReader sr = File.OpenText(reportFileName)) {
					while (!sr.EndOfStream) {
						string s = sr.ReadLine();
						// Only WARNING and INFO lines are filtered; other lines only feed the
						// module and source tracking for ".syr".
						if (Regex.Match(s, "^(WARNING|INFO):").Success) {
							switch (this.extentions[i]) {
							case ".bld":
							case "_map.map":
							case ".par":
							case ".twr":
							case ".bgn":
								// WARNING/INFO messages end with '.'
								while (i != 0 && s.Last() != '.' && !sr.EndOfStream) {
									string ss = sr.ReadLine();
									if (ss == "")
										break;
									s += Regex.Replace(ss, @"^ +", " ");
								}
								break;
							}
							// The module and source tags become <...> parts that filters can match
							// and that CreateAFilterFromItem copies into filter names.
							if (module != "") s += " <module=" + module + ">";
							if (source != "") s += " <source=" + source + ">";
							this.ProcessLine(i, s);
						}
						else {
							Match m;
							switch (this.extentions[i]) {
							case ".syr":
								m = Regex.Match(s, @"^Analyzing(?: top)? module <([^>]+)>");
								if (m.Success) module = m.Groups[1].Value;
								m = Regex.Match(s, @"Module <([^>]+)> is correct for synthesis.");
								if (m.Success) {
									// An end marker naming a different unit throws, and the catch
									// below ends the reading of that file.
									if (module != m.Groups[1].Value)
										throw new Exception("logic error");
									module = "";
								}
								m = Regex.Match(s, @"^Synthesizing(?: \(advanced\))? Unit <([^>]+)>.");
								if (m.Success) module = m.Groups[1].Value;
								m = Regex.Match(s, @"^    Related source file is ""([^""]+)"".");
								if (m.Success) source = m.Groups[1].Value;
								m = Regex.Match(s, @"Unit <([^>]+)> synthesized(?: \(advanced\))?.");
								if (m.Success) {
									if (module != m.Groups[1].Value)
										throw new Exception("logic error");
									module = "";
									source = "";
								}
								break;
							}
						}
					}
				}
			} catch { }
		}

		private void ProcessLine(int i, string line) {
			// Lines that no enabled filter matches are the ones shown.
			if (!this.NodesMatches(i, this.treeView1.Nodes, line)) {
				this.listBoxResult.Items.Add(line);
			}
		}

		private bool NodesMatches(int i, TreeNodeCollection nodes, string line) {
			// Depth first, only checked nodes, so an unchecked node turns off its whole subtree. A
			// pattern counts only on a leaf. The first match wins, and each node from the root
			// down to the matching leaf gets +1; for example, leaf B under root A matching raises
			// both.
			foreach (TreeNode n in nodes) {
				if (n.Checked) {
					if (n.ToolTipText != "" && Regex.IsMatch(line, n.ToolTipText) &&
						n.Nodes.Count == 0) {
						n.Tag = ((int) n.Tag) + 1;
						return true;
					}
					if (this.NodesMatches(i, n.Nodes, line)) {
						n.Tag = ((int) n.Tag) + 1;
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		#region Top
		private void stayTopToolStripMenuItem_Click(object sender, EventArgs e) {
			this.SetTopMost(this.stayTopToolStripMenuItem.Checked);
		}

		private void SetTopMost(bool top) {
			// A bold menu font marks the always-on-top state; Checked is set too, because the Load
			// handler calls this directly.
			if (top)
				this.stayTopToolStripMenuItem.Font =
					new Font(this.stayTopToolStripMenuItem.Font , FontStyle.Bold);
			else
				this.stayTopToolStripMenuItem.Font =
					new Font(this.stayTopToolStripMenuItem.Font , FontStyle.Regular);
			this.TopMost = top;
			this.stayTopToolStripMenuItem.Checked = top;
		}
		#endregion

		#region Search Invalid
		private void button2_Click(object sender, EventArgs e) {
			// The search starts after the selected node, or after the top visible node when
			// nothing is selected.
			TreeNode n = this.treeView1.SelectedNode;
			if (n == null)
				n = this.treeView1.TopNode;
			if (n == null)
				return;
			TreeNode start = n;
			while (true) {
				// The walk wraps past the end back to the first node and stops when it returns to
				// the start, so it visits every node at most once. A leaf whose count is zero, meaning
				// it matched nothing, is selected.
				n = NextNode(n, true);
				if (n == start)
					break;
				// A null Tag means no count has been computed for this node, so it is skipped.
				if (n.Tag == null)
					continue;
				if (!n.Tag.Equals(0))
					continue;
				if (n.Nodes.Count > 0)
					continue;
				this.treeView1.SelectedNode = n;
				this.treeView1.Select();
				return;
			}
		}

		private TreeNode NextNode(TreeNode node, bool include_childrent = true) {
			// Pre-order: children first, then the next sibling, then the parent's next sibling.
			// Climbing passes false, so a finished subtree is not entered again.
			if (include_childrent && node.Nodes.Count > 0)
				return node.Nodes[0];
			if (node.NextNode != null)
				return node.NextNode;
			TreeNode parent = node.Parent;
			if (parent != null)
				return NextNode(parent, false);
			// Past the last root node the walk wraps to the first node of the tree.
			return this.treeView1.Nodes[0];
		}
		#endregion

		#region Debug
		[DllImport("user32.dll")]
		private static extern int MessageBeep(uint n);	// 0: MB_OK
		#endregion
	}
}
