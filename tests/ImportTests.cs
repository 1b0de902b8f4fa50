/*
 * Writes small GPX 1.1 files and imports them through the menu, checking the saved track's ID,
 * header and packed points, and that failed or file-less imports change nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Igotrackexplorer.Tests
{
	public class ImportTests
	{
		static string Gpx(Ui ui, string points)
		{
			string path = Path.Combine(ui.Dir, "track.gpx");
			File.WriteAllText(path, "<gpx xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><trkseg>" + points + "</trkseg></trk></gpx>");
			return path;
		}
		
		[Fact]
		public void ImportedTrackIsWrittenBySave()
		{
			using (Ui ui = new Ui()) {
				string db = ui.Open("igo.db", new Track(2, "A", 1, 1), new Track(5, "B", 3, 0));
				// The second point changes only longitude and the third only latitude, isolating
				// each coordinate.
				string gpx = Gpx(ui,
					"<trkpt lat=\"47.5\" lon=\"19.1\"><time>2020-05-01T10:00:00</time></trkpt>" +
					"<trkpt lat=\"47.5\" lon=\"-0.5\"><time>2020-05-01T10:00:10</time></trkpt>" +
					"<trkpt lat=\"-0.5\" lon=\"19.1\"><time>2020-05-01T10:00:20</time></trkpt>");
				ui.Menu("importGPXFileToolStripMenuItem", gpx);
				Assert.Empty(ui.Messages);
				Assert.Equal("Nyomvonal", ui.List.Items[2].Text);
				ui.Save();
				
				List<Track> tracks = Db.Read(db);
				Assert.Equal(3, tracks.Count);
				Track t = tracks[2];
				// The new ID is one past the highest existing, 5 + 1; header byte 20 holds the
				// name's UTF-16 length, 9 characters giving 18.
				Assert.Equal(6, t.ID);
				Assert.Equal(18, t.HDR[20]);
				Assert.Equal("Nyomvonal", t.Name);
				Assert.Equal(2, t.HDR[8]);
				Assert.Equal(1, t.HDR[12]);
				Assert.Equal(36, t.DATA.Length);
				// Each point is 12 bytes: Unix seconds of the time read as UTC, then longitude and
				// latitude times 8388608, so 47.5 gives 398458880 and 19.1 gives 160222412 with
				// its fraction dropped.
				int[] expected = { 1588327200, 160222412, 398458880, 1588327210, -4194304, 398458880, 1588327220, 160222412, -4194304 };
				for (int i = 0; i < 9; i++) {
					Assert.Equal(expected[i], BitConverter.ToInt32(t.DATA, i * 4));
				}
				
				ui.Open("igo1.db");
				ui.Menu("importGPXFileToolStripMenuItem", gpx);
				Assert.Empty(ui.Messages);
				// With no existing rows the imported track gets ID 1.
				Assert.Equal("1", ui.List.Items[0].SubItems[2].Text);
			}
		}
		
		[Fact]
		public void ImportErrorsLeaveTheFileAlone()
		{
			using (Ui ui = new Ui()) {
				string gpx = Gpx(ui, "");
				ui.Menu("importGPXFileToolStripMenuItem", gpx);
				Assert.Equal(new[] { "Nincs megnyitott igo.db fájl!" }, ui.Messages);
				
				string db = ui.Open("igo.db", new Track(1, "A", 1, 1));
				ui.Menu("importGPXFileToolStripMenuItem", gpx);
				Assert.Equal("Hiba történt a track importálása közben!", ui.Messages[1]);
				Assert.Single(ui.List.Items);
				ui.Save();
				Assert.Single(Db.Read(db));
			}
		}
	}
}
