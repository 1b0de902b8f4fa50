using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Igotrackexplorer.Tests
{
	/// <summary>
	/// Drives a MainForm as a user does: its menu items, keys and list events, with its file
	/// dialogs and message boxes answered from a timer.
	/// </summary>
	public sealed class Ui : IDisposable
	{
		public readonly MainForm Form;
		public readonly List<string> Messages = new List<string>();
		public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		
		public Ui()
		{
			Directory.CreateDirectory(Dir);
			Application.EnableVisualStyles();
			Form = new MainForm();
			Form.Show();
		}
		
		public ListView List {
			get {
				return Form.ListView1;
			}
		}
		
		public T Get<T>(string field)
		{
			return (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
		}
		
		public DataTable Rows(int slot)
		{
			return Get<DataSet[]>("sqdataset")[slot].Tables[0];
		}
		
		/// <summary>
		/// Clicks a File menu item. Its file dialog returns OK with file; a message box is read
		/// into Messages and closed.
		/// </summary>
		public void Menu(string item, string file)
		{
			Get<OpenFileDialog>(item == "openToolStripMenuItem" ? "openFileDialog1" : "openFileDialog2").FileName = file;
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form modal in Application.OpenForms.OfType<Form>().ToArray()) {
					if (modal == Form) {
						continue;
					}
					FieldInfo text = modal.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if (text != null) {
						Messages.Add((string)text.GetValue(modal));
						modal.Close();
					} else if (modal.AcceptButton != null) {
						modal.AcceptButton.PerformClick();
					}
				}
			};
			timer.Start();
			Get<ToolStripMenuItem>(item).PerformClick();
			timer.Stop();
		}
		
		public string Open(string name, params Track[] tracks)
		{
			string path = Path.Combine(Dir, name);
			Db.Create(path, tracks);
			Menu("openToolStripMenuItem", path);
			return path;
		}
		
		public void Save()
		{
			Menu("saveToolStripMenuItem", null);
		}
		
		/// <summary>Raises a control's event through its protected On... method.</summary>
		public void Raise(Control control, string name, EventArgs e)
		{
			control.GetType().GetMethod("On" + name, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}
		
		public void Key(Keys keys)
		{
			Raise(Form, "KeyDown", new KeyEventArgs(keys));
		}
		
		/// <summary>Selects the list items at these positions and focuses the first.</summary>
		public void Select(params int[] items)
		{
			List.SelectedItems.Clear();
			foreach (int i in items) {
				List.Items[i].Selected = true;
			}
			List.FocusedItem = List.Items[items[0]];
		}
		
		public void Dispose()
		{
			Form.Dispose();
			Directory.Delete(Dir, true);
		}
	}
	
	public class Track
	{
		public long ID;
		public long F1;
		public byte[] HDR;
		public byte[] DATA;
		
		public Track(long id, string name, byte colour, byte shown)
		{
			ID = id;
			F1 = 1600000000 + id * 86400;
			HDR = Hdr(name, colour, shown);
			DATA = new byte[12];
		}
		
		/// <summary>24 bytes with colour (8), shown (12) and name length (20), the UTF-16 name, 12 zero bytes.</summary>
		public static byte[] Hdr(string name, byte colour, byte shown)
		{
			byte[] bname = Encoding.Unicode.GetBytes(name);
			byte[] hdr = new byte[24 + bname.Length + 12];
			hdr[8] = colour;
			hdr[12] = shown;
			hdr[20] = (byte)bname.Length;
			bname.CopyTo(hdr, 24);
			return hdr;
		}
		
		public string Name {
			get {
				return Encoding.Unicode.GetString(HDR, 24, HDR[20]);
			}
		}
	}
	
	/// <summary>Writes and reads the igo.db files that the tests open.</summary>
	public static class Db
	{
		public static void Create(string path, Track[] tracks)
		{
			using (SQLiteConnection db = new SQLiteConnection("Data Source=" + path)) {
				db.Open();
				new SQLiteCommand("CREATE TABLE TRACKS_V1 (ID INTEGER PRIMARY KEY, F1 INTEGER, F2 INTEGER, HDR BLOB, DATA BLOB)", db).ExecuteNonQuery();
				foreach (Track t in tracks) {
					SQLiteCommand insert = new SQLiteCommand("INSERT INTO TRACKS_V1 VALUES (@ID, @F1, 0, @HDR, @DATA)", db);
					insert.Parameters.AddWithValue("@ID", t.ID);
					insert.Parameters.AddWithValue("@F1", t.F1);
					insert.Parameters.AddWithValue("@HDR", t.HDR);
					insert.Parameters.AddWithValue("@DATA", t.DATA);
					insert.ExecuteNonQuery();
				}
			}
		}
		
		/// <summary>The file's tracks, by ID.</summary>
		public static List<Track> Read(string path)
		{
			List<Track> tracks = new List<Track>();
			using (SQLiteConnection db = new SQLiteConnection("Data Source=" + path)) {
				db.Open();
				using (SQLiteCommand command = new SQLiteCommand("SELECT ID, HDR, DATA FROM TRACKS_V1 ORDER BY ID", db))
				using (SQLiteDataReader reader = command.ExecuteReader()) {
					while (reader.Read()) {
						Track t = new Track(reader.GetInt64(0), "", 0, 0);
						t.HDR = (byte[])reader[1];
						t.DATA = (byte[])reader[2];
						tracks.Add(t);
					}
				}
			}
			return tracks;
		}
	}
}
