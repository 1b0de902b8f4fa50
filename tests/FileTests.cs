/*
 * Opens generated track files through the File menu and checks the tree and list columns, the
 * refusal of a zero-byte file and of a fifth file, and list switching by tree node.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Igotrackexplorer.Tests
{
	public class FileTests
	{
		[Fact]
		public void OpenListsNameTimeIdAndIcon()
		{
			using (Ui ui = new Ui()) {
				string db = ui.Open("igo.db", new Track(1, "Első út", 3, 1), new Track(2, "Rejtett", 6, 0), new Track(3, "Sárga ő", 9, 1));
				Assert.Equal(db, ui.Get<TreeView>("treeView1").Nodes[0].Text);
				// Track 1's F1 is 1600000000 + 86400, shown as 2020-09-14 12:26:40; rows run
				// highest ID first, so it is item 2.
				ListViewItem item = ui.List.Items[2];
				Assert.Equal(new[] { "Első út", new DateTime(2020, 9, 14, 12, 26, 40).ToString(), "1" }, new[] { item.Text, item.SubItems[1].Text, item.SubItems[2].Text });
				Assert.Equal("Sárga ő", ui.List.Items[0].Text);
				// A shown track's icon is its colour less one (9 gives 8, 3 gives 2); a hidden one
				// gets -1.
				Assert.Equal(new[] { 8, -1, 2 }, new[] { ui.List.Items[0].ImageIndex, ui.List.Items[1].ImageIndex, item.ImageIndex });
			}
		}
		
		[Fact]
		public void OpenRefusesAFileWithoutTracksAndAFifthFile()
		{
			using (Ui ui = new Ui()) {
				ui.Open("igo0.db", new Track(1, "A", 1, 1));
				string empty = Path.Combine(ui.Dir, "igo1.db");
				File.WriteAllBytes(empty, new byte[0]);
				ui.Menu("openToolStripMenuItem", empty);
				Assert.Equal(new[] { "A fájl nem tartalmaz rögzített nyomvonalat!" }, ui.Messages);
				
				ui.Open("igo2.db", new Track(7, "B", 1, 1));
				Assert.Equal("7", ui.Rows(1).Rows[0]["ID"].ToString());
				// Tables with no rows still open, so only the fifth file is refused and four nodes
				// remain.
				ui.Open("igo3.db");
				ui.Open("igo4.db");
				ui.Open("igo5.db");
				Assert.Equal("Nem nyitható meg több iGO.db fájl!", ui.Messages[1]);
				Assert.Equal(4, ui.Get<TreeView>("treeView1").Nodes.Count);
			}
		}
		
		[Fact]
		public void SelectingAFileShowsItsTracks()
		{
			using (Ui ui = new Ui()) {
				ui.Open("igo0.db", new Track(1, "Első", 1, 1));
				ui.Open("igo1.db", new Track(1, "Második", 1, 1));
				TreeView tree = ui.Get<TreeView>("treeView1");
				tree.SelectedNode = tree.Nodes[0];
				Assert.Equal("Első", ui.List.Items[0].Text);
				tree.SelectedNode = tree.Nodes[1];
				Assert.Equal("Második", ui.List.Items[0].Text);
			}
		}
	}
}
