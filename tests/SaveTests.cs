/*
 * Edits a file through colour, copy, delete, paste and double-click, saves twice, and checks the
 * rows written and that the list is reread from the file.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace Igotrackexplorer.Tests
{
	public class SaveTests
	{
		[Fact]
		public void SaveWritesChangesAndTheListFollowsTheFile()
		{
			using (Ui ui = new Ui()) {
				ui.Save();
				Assert.Equal(new[] { "Nincs megnyitott igo.db fájl!" }, ui.Messages);
				Track first = new Track(1, "Egy", 1, 0);
				string db = ui.Open("igo.db", first, new Track(2, "Kettő", 2, 1), new Track(3, "Három", 3, 1));
				// Rows run highest ID first, so item 0 is ID 3 (turned colour 7), item 2 ID 1
				// (copied) and item 1 ID 2 (deleted); the paste becomes ID 4.
				ui.Select(0);
				ui.Get<ToolStripMenuItem>("LilaToolStripMenuItem").PerformClick();
				ui.Select(2);
				ui.Key(Keys.Control | Keys.C);
				ui.Select(1);
				ui.Key(Keys.Delete);
				ui.Key(Keys.Control | Keys.V);
				ui.Save();
				
				List<Track> tracks = Db.Read(db);
				Assert.Equal(new long[] { 1, 3, 4 }, tracks.ConvertAll(t => t.ID));
				Assert.Equal(7, tracks[1].HDR[8]);
				Assert.Equal(first.HDR, tracks[2].HDR);
				Assert.Equal("4", ui.List.Items[0].SubItems[2].Text);
				
				// After the save the list reads 4, 3, 1, so this turns on ID 1 and the delete
				// below removes ID 4.
				ui.Select(2);
				ui.Raise(ui.List, "DoubleClick", System.EventArgs.Empty);
				ui.Select(0);
				ui.Key(Keys.Delete);
				ui.Save();
				
				tracks = Db.Read(db);
				Assert.Equal(new long[] { 1, 3 }, tracks.ConvertAll(t => t.ID));
				Assert.Equal(1, tracks[0].HDR[12]);
				Assert.Equal(1, tracks[1].HDR[12]);
			}
		}
	}
}
