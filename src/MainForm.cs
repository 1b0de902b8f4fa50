/*
 * Browses and edits the tracks in the TRACKS_V1 table of up to four SQLite files opened side by
 * side. Each opened file gets one slot in three parallel arrays (connection, adapter, DataSet),
 * and its tree node's Tag holds that slot number. Selecting a node sets sel_dataset, which every
 * other handler reads. FillListView decodes each row's header blob into a name, time and colour
 * icon, and tags each list item with its row index so edits go straight back to the DataSet row.
 * Toggling, colouring, renaming, GPX import, paste and delete change only the in-memory rows until
 * Save writes them through the adapter and reloads the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

namespace Igotrackexplorer
{
	/// <summary>
	/// Main window: a tree of opened files on the left and the tracks of the selected file on the
	/// right. Keyboard and context-menu handlers act on the selected list items of the selected
	/// file.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// One slot per opened file, indexed by the same number as the matching connection, adapter
		/// and tree node Tag. The length of 4 caps how many files can be open at once.
		/// </summary>
		private DataSet[] sqdataset = new DataSet[4];
		private readonly SQLiteConnection[] sqconnection = new SQLiteConnection[4];
		private readonly SQLiteDataAdapter[] sqadapter = new SQLiteDataAdapter[4];
		
		/// <summary>
		/// Slot of the file shown in the list, or -1 before any file is opened. The handlers that
		/// check for -1 return early or show a message.
		/// </summary>
		public int sel_dataset = -1;
		/// <summary>
		/// Slot of the most recently opened file. It is incremented before each open attempt, so it
		/// also sets the index of the next tree node.
		/// </summary>
		public int last_dataset = -1;
		/// <summary>
		/// Slot of the file that the last copy came from.
		/// </summary>
		public int clipdataset = -1;
		public ListView.SelectedListViewItemCollection selected;
		/// <summary>
		/// Allocated on copy with one entry per selected item.
		/// </summary>
		public int[] cliprows;
		
		public MainForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.offStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.BarnaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.NarancsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.VilagoszoldToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.PirosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.VilagoskekToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.KekToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LilaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ZoldToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SargaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importGPXFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.listView1 = new System.Windows.Forms.ListView();
			this.contextMenuStrip1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.offStripMenuItem,
									this.toolStripSeparator1,
									this.BarnaToolStripMenuItem,
									this.NarancsToolStripMenuItem,
									this.VilagoszoldToolStripMenuItem,
									this.PirosToolStripMenuItem,
									this.VilagoskekToolStripMenuItem2,
									this.KekToolStripMenuItem,
									this.LilaToolStripMenuItem,
									this.ZoldToolStripMenuItem,
									this.SargaToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(139, 230);
			// 
			// offStripMenuItem
			// 
			this.offStripMenuItem.Name = "offStripMenuItem";
			this.offStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.offStripMenuItem.Text = "Track Ki/be";
			this.offStripMenuItem.Click += new System.EventHandler(this.OffStripMenuItemClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(135, 6);
			// 
			// BarnaToolStripMenuItem
			// 
			this.BarnaToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("BarnaToolStripMenuItem.Image")));
			this.BarnaToolStripMenuItem.Name = "BarnaToolStripMenuItem";
			this.BarnaToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.BarnaToolStripMenuItem.Text = "Barna";
			this.BarnaToolStripMenuItem.Click += new System.EventHandler(this.BarnaToolStripMenuItemClick);
			// 
			// NarancsToolStripMenuItem
			// 
			this.NarancsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("NarancsToolStripMenuItem.Image")));
			this.NarancsToolStripMenuItem.Name = "NarancsToolStripMenuItem";
			this.NarancsToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.NarancsToolStripMenuItem.Text = "Narancs";
			this.NarancsToolStripMenuItem.Click += new System.EventHandler(this.NarancsToolStripMenuItemClick);
			// 
			// VilagoszoldToolStripMenuItem
			// 
			this.VilagoszoldToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("VilagoszoldToolStripMenuItem.Image")));
			this.VilagoszoldToolStripMenuItem.Name = "VilagoszoldToolStripMenuItem";
			this.VilagoszoldToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.VilagoszoldToolStripMenuItem.Text = "Vilagoszold";
			this.VilagoszoldToolStripMenuItem.Click += new System.EventHandler(this.VilagoszoldToolStripMenuItemClick);
			// 
			// PirosToolStripMenuItem
			// 
			this.PirosToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("PirosToolStripMenuItem.Image")));
			this.PirosToolStripMenuItem.Name = "PirosToolStripMenuItem";
			this.PirosToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.PirosToolStripMenuItem.Text = "Piros";
			this.PirosToolStripMenuItem.Click += new System.EventHandler(this.PirosToolStripMenuItemClick);
			// 
			// VilagoskekToolStripMenuItem2
			// 
			this.VilagoskekToolStripMenuItem2.Image = ((System.Drawing.Image)(resources.GetObject("VilagoskekToolStripMenuItem2.Image")));
			this.VilagoskekToolStripMenuItem2.Name = "VilagoskekToolStripMenuItem2";
			this.VilagoskekToolStripMenuItem2.Size = new System.Drawing.Size(138, 22);
			this.VilagoskekToolStripMenuItem2.Text = "Vilagoskek";
			this.VilagoskekToolStripMenuItem2.Click += new System.EventHandler(this.VilagoskekToolStripMenuItem2Click);
			// 
			// KekToolStripMenuItem
			// 
			this.KekToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("KekToolStripMenuItem.Image")));
			this.KekToolStripMenuItem.Name = "KekToolStripMenuItem";
			this.KekToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.KekToolStripMenuItem.Text = "Kek";
			this.KekToolStripMenuItem.Click += new System.EventHandler(this.KekToolStripMenuItemClick);
			// 
			// LilaToolStripMenuItem
			// 
			this.LilaToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("LilaToolStripMenuItem.Image")));
			this.LilaToolStripMenuItem.Name = "LilaToolStripMenuItem";
			this.LilaToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.LilaToolStripMenuItem.Text = "Lila";
			this.LilaToolStripMenuItem.Click += new System.EventHandler(this.LilaToolStripMenuItemClick);
			// 
			// ZoldToolStripMenuItem
			// 
			this.ZoldToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ZoldToolStripMenuItem.Image")));
			this.ZoldToolStripMenuItem.Name = "ZoldToolStripMenuItem";
			this.ZoldToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.ZoldToolStripMenuItem.Text = "Zold";
			this.ZoldToolStripMenuItem.Click += new System.EventHandler(this.ZoldToolStripMenuItemClick);
			// 
			// SargaToolStripMenuItem
			// 
			this.SargaToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("SargaToolStripMenuItem.Image")));
			this.SargaToolStripMenuItem.Name = "SargaToolStripMenuItem";
			this.SargaToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.SargaToolStripMenuItem.Text = "Sarga";
			this.SargaToolStripMenuItem.Click += new System.EventHandler(this.SargaToolStripMenuItemClick);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "9.bmp");
			this.imageList1.Images.SetKeyName(1, "1.bmp");
			this.imageList1.Images.SetKeyName(2, "2.bmp");
			this.imageList1.Images.SetKeyName(3, "3.bmp");
			this.imageList1.Images.SetKeyName(4, "4.bmp");
			this.imageList1.Images.SetKeyName(5, "5.bmp");
			this.imageList1.Images.SetKeyName(6, "6.bmp");
			this.imageList1.Images.SetKeyName(7, "7.bmp");
			this.imageList1.Images.SetKeyName(8, "8.bmp");
			// 
			// menuStrip1
			//
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.fileToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(752, 24);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.openToolStripMenuItem,
									this.importGPXFileToolStripMenuItem,
									this.saveToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.openToolStripMenuItem.Text = "Open..";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.OpenToolStripMenuItemClick);
			// 
			// importGPXFileToolStripMenuItem
			// 
			this.importGPXFileToolStripMenuItem.Name = "importGPXFileToolStripMenuItem";
			this.importGPXFileToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.importGPXFileToolStripMenuItem.Text = "Import GPX file..";
			this.importGPXFileToolStripMenuItem.Click += new System.EventHandler(this.ImportGPXFileToolStripMenuItemClick);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.saveToolStripMenuItem.Text = "Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.SaveToolStripMenuItemClick);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 24);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeView1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.listView1);
			this.splitContainer1.Size = new System.Drawing.Size(752, 387);
			this.splitContainer1.SplitterDistance = 250;
			this.splitContainer1.TabIndex = 2;
			// 
			// treeView1
			// 
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.Location = new System.Drawing.Point(0, 0);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(250, 387);
			this.treeView1.TabIndex = 1;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeView1AfterSelect);
			// 
			// listView1
			//
			this.listView1.BackColor = System.Drawing.SystemColors.Window;
			this.listView1.ContextMenuStrip = this.contextMenuStrip1;
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.LabelEdit = true;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.ShowGroups = false;
			this.listView1.Size = new System.Drawing.Size(498, 387);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.DoubleClick += new System.EventHandler(this.ListView1DoubleClick);
			this.listView1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ListView1AfterLabelEdit);
			//
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(752, 411);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.menuStrip1);
			this.KeyPreview = true;
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainForm";
			this.Text = "iGO Track Explorer";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainFormKeyDown);
			this.contextMenuStrip1.ResumeLayout(false);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.Windows.Forms.OpenFileDialog openFileDialog2;
		private System.Windows.Forms.ToolStripMenuItem importGPXFileToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem BarnaToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem NarancsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem VilagoszoldToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem PirosToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem VilagoskekToolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem KekToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem LilaToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ZoldToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem SargaToolStripMenuItem;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem offStripMenuItem;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Exposes the track list to code outside the form.
		/// </summary>
		public System.Windows.Forms.ListView ListView1 {
			get {
				return listView1;
			}
		}
		/// <summary>
		/// Opens an igo*.db file into the next free slot, loads TRACKS_V1 newest ID first, adds a
		/// tree node for it and shows its tracks.
		/// </summary>
		void OpenToolStripMenuItemClick(object sender, EventArgs e)
		{
			openFileDialog1.InitialDirectory = "C:\\";
			openFileDialog1.Filter = "igo.db files (igo*.db)|igo*.db|All files (*.*)|*.*";
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.RestoreDirectory = true;
			if (openFileDialog1.ShowDialog() == DialogResult.OK) {
				try {
					last_dataset = last_dataset + 1;
					// Fill opens and closes this connection itself, so nothing is opened here.
					sqconnection[last_dataset] = new SQLiteConnection("Data Source=" + openFileDialog1.FileName + ";Version=3;New=False;Compress=True;");
					sqadapter[last_dataset] = new SQLiteDataAdapter("SELECT * FROM TRACKS_V1 ORDER BY ID DESC", sqconnection[last_dataset]);
					sqdataset[last_dataset] = new DataSet();
					sqadapter[last_dataset].Fill(sqdataset[last_dataset]);
					TreeNode tree1 = new TreeNode(openFileDialog1.FileName);
					treeView1.Nodes.Add(tree1);
					// The new node's position equals last_dataset only while every successful open
					// adds exactly one node, and TreeView1AfterSelect depends on that match.
					treeView1.Nodes[last_dataset].Tag = last_dataset;
					treeView1.Refresh();
					
					sel_dataset = last_dataset;
					
					FillListView(last_dataset);
				} catch (System.IndexOutOfRangeException) {
					MessageBox.Show("Nem nyitható meg több iGO.db fájl!");
				} catch (System.Exception) {
					// Any other failure, such as a file without a TRACKS_V1 table, gives the slot
					// back so the next open reuses it.
					last_dataset = last_dataset - 1;
					MessageBox.Show("A fájl nem tartalmaz rögzített nyomvonalat!");
				}
			}
		}
		/// <summary>
		/// Rebuilds the list for one slot from its DataSet. Header layout as read here: byte 8 is
		/// the colour number (1..9), byte 12 is the on flag, byte 20 is the name length in bytes,
		/// and the UTF-16 name starts at byte 24.
		/// </summary>
		void FillListView(int actdataset)
		{
			// Before any file is open there is nothing to list.
			if (actdataset == -1) {
				return;
			}
			Encoding HU = Encoding.GetEncoding(852);
			Encoding UNICODE = Encoding.Unicode;
			
			listView1.BeginUpdate();
			listView1.Clear();
			listView1.Columns.Add("Név", 220, HorizontalAlignment.Left);
			listView1.Columns.Add("Idő", 120, HorizontalAlignment.Left);
			listView1.Columns.Add("Sorszám", 60, HorizontalAlignment.Left);
			listView1.SmallImageList = this.imageList1;
			
			int rowindex = 0;
			int i = 0;
			
			// Deleted rows stay in Rows until saved, so i keeps counting over them. Each item's
			// Tag is therefore the row's real index in Rows, while rowindex counts only the
			// visible items.
			foreach (DataRow row in sqdataset[actdataset].Tables[0].Rows) {
				if (row.RowState != DataRowState.Deleted) {
					
					// The header is copied into a fixed 108-byte buffer, the largest header that
					// renaming allows (24 + 36*2 + 12).
					Byte[] hdr = new Byte[108];
					((Byte[])row[3]).CopyTo(hdr, 0);
					
					// Example: for the name "Nyomvonal", hdr[20] is 18, so bytes 24..41 are
					// converted from UTF-16 to code page 852 and then decoded back into a string.
					Byte[] bform = Encoding.Convert(UNICODE, HU, hdr, 24, hdr[20]);
					
					Char[] chars = new Char[HU.GetCharCount(bform, 0, bform.Length)];
					HU.GetChars(bform, 0, bform.Length, chars, 0);
					
					String sform = new String(chars);
					
					listView1.Items.Add(sform);
					// Column 1 holds seconds since 1970-01-01, shown through timeconvert.
					listView1.Items[rowindex].SubItems.Add(timeconvert(Convert.ToInt32(row[1])).ToString());
					listView1.Items[rowindex].SubItems.Add(row[0].ToString());
					// Only a track whose flag is on shows an icon. Colour numbers 1..9 map to
					// image indices 0..8, and -1 leaves the item without an icon.
					if (hdr[12] == 1) {
						listView1.Items[rowindex].ImageIndex = hdr[8]-1;
					} else {
						listView1.Items[rowindex].ImageIndex = -1;
					}
					
					listView1.Items[rowindex].Tag = i;
					rowindex++;
					i++;
				} else {
					i++;
				}
			}
			listView1.EndUpdate();
		}
		/// <summary>
		/// The node Tag is the slot number set in OpenToolStripMenuItemClick.
		/// </summary>
		void TreeView1AfterSelect(object sender, TreeViewEventArgs e)
		{
			sel_dataset = (int)e.Node.Tag;
			FillListView(sel_dataset);
		}
		/// <summary>
		/// Flips the on flag of the focused track and updates only its icon instead of rebuilding
		/// the whole list.
		/// </summary>
		void ListView1DoubleClick(object sender, EventArgs e)
		{
			Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[(int)listView1.FocusedItem.Tag][3];
			if (hdr[12] == 0) {
				hdr[12] = 1;
				// A track switched on with colour 0 gets colour 1, so its image index becomes 0
				// and not -1.
				if (hdr[8] == 0) {
					hdr[8] = 1;
				}
				sqdataset[sel_dataset].Tables[0].Rows[(int)listView1.FocusedItem.Tag][3] = hdr;
				listView1.FocusedItem.ImageIndex = hdr[8]-1;
				listView1.Refresh();
			} else {
				hdr[12] = 0;
				sqdataset[sel_dataset].Tables[0].Rows[(int)listView1.FocusedItem.Tag][3] = hdr;
				listView1.FocusedItem.ImageIndex = -1;
				listView1.Refresh();
			}
		}
		/// <summary>
		/// Reads a GPX file through DataSet.ReadXml, packs every trkpt row into one DATA blob, and
		/// adds it to the selected file as a new track named "Nyomvonal". The track is switched on
		/// with colour 2. Any exception shows a single error message, and no row is added if it is
		/// thrown before Rows.Add.
		/// </summary>
		void ImportGPXFileToolStripMenuItemClick(object sender, EventArgs e)
		{
			openFileDialog2.Filter = "GPX files (*.gpx)|*.gpx|All files	(*.*)|*.*";
			openFileDialog2.FilterIndex = 1;
			openFileDialog2.RestoreDirectory = true;
			if (openFileDialog2.ShowDialog() == DialogResult.OK) {
				try {
					if (sel_dataset == -1) {
						MessageBox.Show("Nincs megnyitott igo.db fájl!");
					} else {
						DataSet importtracks = new DataSet();
						importtracks.ReadXml(openFileDialog2.FileName);
						
						DataTable dtimport = importtracks.Tables["trkpt"];
						
						// Twelve bytes per track point, laid out as FromGPX builds them.
						Byte[] tarray = new Byte[dtimport.Rows.Count*12];
						
						Byte[] fdata = new Byte[12];
						// Formadarab:
						// 4 bájt: DATE
						// 4 bájt: LON
						// 4 bájt: LAT
						
						int arraycount = 0;
						
						foreach (DataRow dr in dtimport.Rows) {
							if (dr[0] != null) {
								DateTime time = Convert.ToDateTime(dr["time"]);
								
								// The hu-HU culture's decimal separator is replaced with ".", so
								// GPX coordinates such as 47.5 parse as numbers.
								CultureInfo culture = new CultureInfo("hu-HU");
								NumberFormatInfo nfi = culture.NumberFormat;
								
								nfi.NumberDecimalSeparator = ".";
								
								fdata = FromGPX(decimal.Parse(dr["lat"].ToString(), nfi), decimal.Parse(dr["lon"].ToString(), nfi), time);
								
								fdata.CopyTo(tarray, arraycount);
								arraycount = arraycount + 12;
							}
						}
						
						// A separate connection with the same connection string is opened just for
						// the MAX(ID) query and closed again before the row is built.
						SQLiteConnection gpxsql = new SQLiteConnection(sqconnection[sel_dataset].ConnectionString);
						SQLiteCommand command = gpxsql.CreateCommand();
						
						gpxsql.Open();
						// The new ID is one above the largest ID stored in the file, or 1 when it
						// holds none. Rows added but not yet saved are not counted.
						command.CommandText = "SELECT MAX(ID) FROM TRACKS_V1";
						SQLiteDataReader reader = command.ExecuteReader();
						DataRow drw = sqdataset[sel_dataset].Tables[0].NewRow();
						reader.Read();
						drw["ID"] = (reader.IsDBNull(0) ? 0 : reader.GetInt32(0)) + 1;
						reader.Close();
						gpxsql.Close();
						
						// F1 and F2 both get the current time as seconds since 1970-01-01.
						drw["F1"] = timestamp(DateTime.Now);
						drw["F2"] = timestamp(DateTime.Now);
						
						drw["DATA"] = tarray;
						
						Encoding HU = Encoding.GetEncoding(852);
						Encoding UNICODE = Encoding.Unicode;
						
						Byte[] bnev = HU.GetBytes("Nyomvonal");
						
						Byte[] uniname = Encoding.Convert(HU, UNICODE, bnev);
						
						// Example: "Nyomvonal" is 9 characters, giving 18 UTF-16 bytes, so the
						// header is 54 bytes long with hdr[20] = 18 and the name at bytes 24..41.
						Byte[] ujhdr = new Byte[uniname.Length + 36];
						
						ujhdr[0] = 155;
						ujhdr[1] = 2;
						
						ujhdr[4] = 231;
						ujhdr[5] = 3;
						
						ujhdr[8] = 2;
						
						// The on flag is set and byte 8 was set to 2, so the imported track shows
						// the second colour.
						ujhdr[12] = 1;
						
						// hossz
						ujhdr[20] = Convert.ToByte(uniname.Length);
						
						uniname.CopyTo(ujhdr, 24);
						
						drw["HDR"] = ujhdr;
						
						sqdataset[sel_dataset].Tables[0].Rows.Add(drw);
						FillListView(sel_dataset);
						listView1.Refresh();
					}
				} catch {
					MessageBox.Show("Hiba történt a track importálása közben!");
				}
			}
		}
		/// <summary>
		/// Packs one track point into 12 bytes in machine byte order. Bytes 0..3 hold whole seconds
		/// since 1970-01-01, and bytes 4..7 and 8..11 hold longitude and latitude divided by the
		/// constant and truncated toward zero. Example: a time of 1970-01-02 00:00:00 gives 86400.
		/// decimal.ToInt32 throws on results outside the int range.
		/// </summary>
		Byte[] FromGPX(decimal lat, decimal lon, DateTime time)
		{
			Byte[] result = new Byte[12];
			
			TimeSpan ts = time - new DateTime(1970, 1, 1);
			
			int seconds = (int)ts.TotalSeconds;
			
			BitConverter.GetBytes(seconds).CopyTo(result, 0);
			BitConverter.GetBytes(decimal.ToInt32(lon/0.000000119209289550781m)).CopyTo(result, 4);
			BitConverter.GetBytes(decimal.ToInt32(lat/0.000000119209289550781m)).CopyTo(result, 8);
			
			return result;
		}
		void ListView1AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// Label is null when the edit is cancelled, and then the header is left unchanged. A
			// label over 36 characters would make the header longer than 108 bytes, so that edit
			// is cancelled.
			if (e.Label != null && e.Label.Length > 36) {
				e.CancelEdit = true;
			} else if (e.Label != null) {
				Encoding HU = Encoding.GetEncoding(852);
				Encoding UNICODE = Encoding.Unicode;
				
				// The label is encoded to code page 852 and then converted to UTF-16, so
				// characters that page cannot encode are replaced. Each character ends up as two
				// bytes.
				Byte[] bnev = HU.GetBytes(e.Label.ToCharArray());
				Byte[] uniname = Encoding.Convert(HU, UNICODE, bnev);
				
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[(int)listView1.FocusedItem.Tag][3];
				
				// The new header is rebuilt at exactly the size the name needs, 24 + 2 bytes per
				// character + 12. Example: a 10-character name gives 56 bytes.
				Byte[] ujhdr = new Byte[24 + (e.Label.Length*2) + 12];
				
				// The first 24 bytes, which include the colour and on flag, are kept from the old
				// header. Everything after the new name is left as zero.
				Array.ConstrainedCopy(hdr, 0, ujhdr, 0, 24);
				
				uniname.CopyTo(ujhdr, 24);
				
				ujhdr[20] = (Byte)(e.Label.Length*2);
				
				sqdataset[sel_dataset].Tables[0].Rows[(int)listView1.FocusedItem.Tag][3] = ujhdr;
			}
		}
		
		/// <summary>
		/// Turns seconds since 1970-01-01 into a DateTime with no time-zone shift. Example: 86400
		/// gives 1970-01-02 00:00:00.
		/// </summary>
		DateTime timeconvert(int time)
		{
			DateTime date = new DateTime(1970, 1, 1);
			TimeSpan ts = TimeSpan.FromSeconds(time);
			date = date + ts;
			return date;
		}
		/// <summary>
		/// The inverse of timeconvert: whole seconds since 1970-01-01, truncated and cast to int.
		/// </summary>
		int timestamp(DateTime time)
		{
			DateTime date = new DateTime(1970, 1, 1);
			
			return (int)(time - date).TotalSeconds;
		}
		/// <summary>
		/// Builds the commands that the adapter applies by row state: added rows are inserted,
		/// modified rows are updated, and deleted rows are removed by ID.
		/// </summary>
		void UpdateDB()
		{
			SQLiteCommand insertCmd = sqconnection[sel_dataset].CreateCommand();
			// ID is not in the insert, so the database assigns it. Pasted rows rely on this
			// because their ID is cleared.
			insertCmd.CommandText = "INSERT INTO TRACKS_V1 (F1, F2, HDR, DATA) VALUES (@F1, @F2, @HDR, @DATA)";
			
			insertCmd.Parameters.Add("@F1", DbType.Int32, 4, "F1");
			insertCmd.Parameters.Add("@F2", DbType.Int32, 4, "F2");
			insertCmd.Parameters.Add("@HDR", DbType.Binary, 108, "HDR");
			insertCmd.Parameters.Add("@DATA", DbType.Binary, 1, "DATA");
			sqadapter[sel_dataset].InsertCommand = insertCmd;
			
			SQLiteCommand updateCmd = sqconnection[sel_dataset].CreateCommand();
			// An update writes only HDR, so changes to any other column of an existing row are not
			// saved.
			updateCmd.CommandText = "UPDATE TRACKS_V1 SET HDR=@HDR WHERE ID=@ID";
			
			updateCmd.Parameters.Add("@ID", DbType.Int32, 4, "ID");
			updateCmd.Parameters.Add("@HDR", DbType.Binary, 0, "HDR");
			sqadapter[sel_dataset].UpdateCommand = updateCmd;
			
			SQLiteCommand deleteCmd = sqconnection[sel_dataset].CreateCommand();
			deleteCmd.CommandText = "DELETE FROM TRACKS_V1 WHERE ID=@ID";
			deleteCmd.Parameters.Add("@ID", DbType.Int32, 4, "ID");
			sqadapter[sel_dataset].DeleteCommand = deleteCmd;
			
			// DataTable.ToString returns the table name, so Update targets the table that Fill
			// created.
			sqadapter[sel_dataset].Update(sqdataset[sel_dataset], sqdataset[sel_dataset].Tables[0].ToString());
		}
		/// <summary>
		/// Writes all pending changes of the selected file, then reloads it.
		/// </summary>
		void SaveToolStripMenuItemClick(object sender, EventArgs e)
		{
			if (sel_dataset == -1) {
				MessageBox.Show("Nincs megnyitott igo.db fájl!");
				return;
			}
			UpdateDB();
			// Reads the saved rows back, so the list's Tags and the IDs that SQLite gave new rows
			// match the file again.
			sqdataset[sel_dataset] = new DataSet();
			sqadapter[sel_dataset].Fill(sqdataset[sel_dataset]);
			FillListView(sel_dataset);
		}
		void MainFormKeyDown(object sender, KeyEventArgs e)
		{
			// Copy, paste and delete act on the selected file, so they do nothing before one is open.
			if (sel_dataset == -1) {
				return;
			}
			// Ctrl+C or Ctrl+Insert copies the full column values of the selected rows onto the
			// clipboard as a clip object.
			if (e.Control == true && e.Alt == false && e.Shift == false) {
				// Clipboard másolás
				if (e.KeyCode == Keys.C || e.KeyCode == Keys.Insert) {
					
					clipdataset = sel_dataset;
					
					selected = this.listView1.SelectedItems;
					cliprows = new int[selected.Count];
					
					int iter = 0;
					
					Object[][] itemarrays = new Object[selected.Count][];
					
					foreach (ListViewItem itc in selected) {
						// Each Tag is a row index into Rows, as FillListView set it.
						itemarrays[iter++] = sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(itc.Tag)].ItemArray;
					}
					
					IDataObject dataob = new DataObject();
					
					clip newclip = new clip(itemarrays);
					
					dataob.SetData(clip.Format.Name, false, newclip);
					
					// The true argument keeps the data on the clipboard after this program exits.
					Clipboard.SetDataObject(dataob, true);
					
					e.Handled = true;
				}
			}
			// Ctrl+V or Shift+Insert pastes into the selected file. Rows are copied by value, so
			// they can be pasted into a different opened file than the one they were copied from.
			if ((e.Control == true && e.Alt == false && e.Shift == false && e.KeyCode == Keys.V) || (e.Control == false && e.Alt == false && e.Shift == true && e.KeyCode == Keys.Insert)) {
				IDataObject dataob = Clipboard.GetDataObject();
				// GetDataObject gives null when the clipboard is empty.
				if (dataob != null && dataob.GetDataPresent(clip.Format.Name, false)) {
					clip newclip = (clip)dataob.GetData(clip.Format.Name);
					
					foreach (object[] itemarray in newclip.datarow) {
						DataRow row = sqdataset[sel_dataset].Tables[0].NewRow();
						row.ItemArray = itemarray;
						// Clearing the ID makes the insert on Save get a new ID from the database
						// instead of reusing the source row's ID.
						row[0] = System.DBNull.Value;
						sqdataset[sel_dataset].Tables[0].Rows.Add(row);
					}
				}
				FillListView(sel_dataset);
				e.Handled = true;
			}
			// Delete only marks the selected rows as deleted. They disappear from the list at
			// once, but the file changes only on Save.
			if (e.Control == false && e.Alt == false && e.Shift == false && e.KeyCode == Keys.Delete) {
				
				selected = this.listView1.SelectedItems;
				foreach (ListViewItem ite in selected) {
					sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)].Delete();
				}
				FillListView(sel_dataset);
			}
		}
		/// <summary>
		/// Each colour handler switches the selected tracks on and sets colour byte 8 to its own
		/// number from 1 to 9. This one uses 1 and skips rows marked deleted, whose values can no
		/// longer be read.
		/// </summary>
		void BarnaToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			foreach (ListViewItem ite in selected) {
				if (sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)].RowState != DataRowState.Deleted) {
					Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
					hdr[12] = 1;
					hdr[8] = 1;
					sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
				}
			}
			FillListView(sel_dataset);
		}
		void NarancsToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 2;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		void VilagoszoldToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 3;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		void PirosToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 4;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		void VilagoskekToolStripMenuItem2Click(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 5;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		void KekToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 6;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		void LilaToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 7;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		void ZoldToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 8;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		void SargaToolStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				hdr[12] = 1;
				hdr[8] = 9;
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		/// <summary>
		/// Toggles the on flag of each selected track. A track switched on with colour 0 gets
		/// colour 1 so it can show an icon.
		/// </summary>
		void OffStripMenuItemClick(object sender, EventArgs e)
		{
			selected = this.listView1.SelectedItems;
			
			foreach (ListViewItem ite in selected) {
				Byte[] hdr = (Byte[])sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3];
				if (hdr[12] == 1) {
					hdr[12] = 0;
				} else {
					hdr[12] = 1;
					if (hdr[8] == 0) {
						hdr[8] = 1;
					}
				}
				sqdataset[sel_dataset].Tables[0].Rows[System.Convert.ToInt32(ite.Tag)][3] = hdr;
			}
			FillListView(sel_dataset);
		}
		/// <summary>
		/// The clipboard and the file dialogs used by this form need a single-threaded apartment.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
