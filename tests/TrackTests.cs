/*
 * Works one open file's list as a user would and checks the header bytes in the window's first
 * data set after each edit, byte 8 for colour and 12 for shown, then rereads the file after saves.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace Igotrackexplorer.Tests
{
	public class TrackTests
	{
		/// <summary>
		/// In these tests the data set rows follow the list's order, so row n is list item n.
		/// </summary>
		static byte[] Hdr(Ui ui, int row)
		{
			return (byte[])ui.Rows(0).Rows[row]["HDR"];
		}
		
		[Fact]
		public void DoubleClickAndTrackKiBeSwitchTracks()
		{
			using (Ui ui = new Ui()) {
				ui.Open("igo.db", new Track(1, "A", 0, 0), new Track(2, "B", 4, 1), new Track(3, "C", 5, 0));
				// Item 0 is C, the highest ID; it was hidden with colour 5, so turning it on gives
				// icon 4.
				ui.Select(0);
				ui.Raise(ui.List, "DoubleClick", System.EventArgs.Empty);
				Assert.Equal(1, Hdr(ui, 0)[12]);
				Assert.Equal(4, ui.List.Items[0].ImageIndex);
				
				ui.Select(1, 2);
				ui.Get<ToolStripMenuItem>("offStripMenuItem").PerformClick();
				// Each selected track flips: B goes off keeping colour 4, while A, colour 0, comes
				// on with colour 1.
				Assert.Equal(new byte[] { 0, 4, 1, 1 }, new[] { Hdr(ui, 1)[12], Hdr(ui, 1)[8], Hdr(ui, 2)[12], Hdr(ui, 2)[8] });
				Assert.Equal(new[] { -1, 0 }, new[] { ui.List.Items[1].ImageIndex, ui.List.Items[2].ImageIndex });
			}
		}
		
		[Fact]
		public void ColourItemSetsColourAndShows()
		{
			using (Ui ui = new Ui()) {
				ui.Get<ToolStripMenuItem>("ZoldToolStripMenuItem").PerformClick();
				ui.Open("igo.db", new Track(1, "A", 2, 0), new Track(2, "B", 4, 1));
				ui.Select(0, 1);
				ui.Get<ToolStripMenuItem>("ZoldToolStripMenuItem").PerformClick();
				for (int i = 0; i < 2; i++) {
					// Both tracks take colour 8 and are shown, whatever their prior state, giving
					// icon 7.
					Assert.Equal(new byte[] { 8, 1 }, new[] { Hdr(ui, i)[8], Hdr(ui, i)[12] });
					Assert.Equal(7, ui.List.Items[i].ImageIndex);
				}
			}
		}
		
		[Fact]
		public void RenameRebuildsTheHeaderAndCancelKeepsIt()
		{
			using (Ui ui = new Ui()) {
				ui.Open("igo.db", new Track(1, "Régi név", 3, 1));
				ui.Select(0);
				// Renaming keeps colour 3 and shown 1 and rebuilds the whole header around the new
				// UTF-16 name.
				ui.Raise(ui.List, "AfterLabelEdit", new LabelEditEventArgs(0, "Új ő"));
				Assert.Equal(Track.Hdr("Új ő", 3, 1), Hdr(ui, 0));
				// A null label, a cancelled edit, leaves the header as it was.
				ui.Raise(ui.List, "AfterLabelEdit", new LabelEditEventArgs(0));
				Assert.Equal(Track.Hdr("Új ő", 3, 1), Hdr(ui, 0));
				// 37 characters, 74 UTF-16 bytes, are refused and the edit cancelled.
				LabelEditEventArgs tooLong = new LabelEditEventArgs(0, new string('x', 37));
				ui.Raise(ui.List, "AfterLabelEdit", tooLong);
				Assert.True(tooLong.CancelEdit);
				Assert.Equal(Track.Hdr("Új ő", 3, 1), Hdr(ui, 0));
			}
		}
		
		[Fact]
		public void DeleteRemovesTracksFromListAndSaveFromFile()
		{
			using (Ui ui = new Ui()) {
				string db = ui.Open("igo.db", new Track(1, "A", 1, 1), new Track(2, "B", 1, 1), new Track(3, "C", 1, 1));
				// Items 0 and 2 are C and A, leaving B.
				ui.Select(0, 2);
				ui.Key(Keys.Delete);
				Assert.Equal("B", ui.List.Items[0].Text);
				Assert.Single(ui.List.Items);
				ui.Save();
				Assert.Equal(new long[] { 2 }, Db.Read(db).ConvertAll(t => t.ID));
			}
		}
		
		[Fact]
		public void PasteAddsCopiesToAnotherFile()
		{
			using (Ui ui = new Ui()) {
				string from = ui.Open("igo0.db", new Track(1, "A", 1, 1), new Track(2, "B", 2, 0), new Track(3, "C", 3, 1));
				string to = ui.Open("igo1.db", new Track(5, "D", 4, 1));
				Clipboard.Clear();
				ui.Key(Keys.Control | Keys.V);
				Assert.Single(ui.List.Items);
				TreeView tree = ui.Get<TreeView>("treeView1");
				tree.SelectedNode = tree.Nodes[0];
				ui.Select(0, 1);
				ui.Key(Keys.Control | Keys.C);
				tree.SelectedNode = tree.Nodes[1];
				ui.Key(Keys.Control | Keys.V);
				Assert.Equal(3, ui.List.Items.Count);
				ui.Save();
				
				List<Track> tracks = Db.Read(to);
				// Copies take the next IDs after 5 in list order, C then B, and the source file
				// keeps its three tracks.
				Assert.Equal(new long[] { 5, 6, 7 }, tracks.ConvertAll(t => t.ID));
				Assert.Equal(new[] { "D", "C", "B" }, tracks.ConvertAll(t => t.Name));
				Assert.Equal(3, Db.Read(from).Count);
			}
			// The copied tracks stay on the clipboard, and a window with no file open pastes nothing.
			using (Ui empty = new Ui()) {
				empty.Key(Keys.Control | Keys.V);
				Assert.Empty(empty.List.Items);
			}
		}
	}
}
