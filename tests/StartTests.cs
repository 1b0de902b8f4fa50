/*
 * Shows a new main window and checks its title, File menu entries, the list's eleven-item context
 * menu and its image list.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Igotrackexplorer.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainWindowHasItsMenusAndColourImages()
		{
			using (Ui ui = new Ui()) {
				Assert.Equal("iGO Track Explorer", ui.Form.Text);
				ToolStripMenuItem file = ui.Get<ToolStripMenuItem>("fileToolStripMenuItem");
				Assert.Equal(new[] { "Open..", "Import GPX file..", "Save" }, new[] { file.DropDownItems[0].Text, file.DropDownItems[1].Text, file.DropDownItems[2].Text });
				ToolStripItemCollection items = ui.List.ContextMenuStrip.Items;
				Assert.Equal("Track Ki/be", items[0].Text);
				Assert.Equal(11, items.Count);
				// Items 2 to 10 are nine entries with 16 by 16 images, as many as the image list
				// holds.
				for (int i = 2; i < 11; i++) {
					Assert.Equal(new Size(16, 16), items[i].Image.Size);
				}
				Assert.Equal(9, ui.Get<ImageList>("imageList1").Images.Count);
			}
		}
	}
}
