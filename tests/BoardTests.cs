/*
 * xUnit makes a new instance for each test, so each test gets its own shown MainForm on an empty
 * board, and Dispose closes it after suppressing the settings finalizer. The tests run one at a
 * time because they share the clipboard, the UI thread and the settings the form reads. Key, Cell
 * and Select drive the grid as keystrokes and selections would, and OnDialog answers a modal
 * dialog that would otherwise block the test.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuDoKu
{
	/// The jobs driven through the main window as a user drives them, under Xvfb
	public class BoardTests : IDisposable
	{
		MainForm f = new MainForm();

		public BoardTests() {
			f.Show();
			// The constructor may have reopened the last game; NewGame clears it and gives a fresh
			// file name.
			f.NewGame();
		}

		public void Dispose() {
			if (f.IsDisposed)
				return;
			GC.SuppressFinalize(f.m_settings);	// no test writes the recent list at close
			f.Close();
		}

		void Key(int x, int y, Keys k) {
			f.grid.CurrentCell = f.grid.Rows[x].Cells[y];
			// A KeyEventArgs built from the bare key has no modifiers, so the handler accepts it.
			f.grid_KeyDown(f.grid, new KeyEventArgs(k));
		}

		string Cell(int x, int y) {
			return f.grid.Rows[x].Cells[y].Value.ToString();
		}

		/// <summary>
		/// Takes row, column pairs: Select(4, 4, 4, 5) selects two cells.
		/// </summary>
		void Select(params int[] xy) {
			f.grid.ClearSelection();
			for (int i = 0; i < xy.Length; i += 2)
				f.grid.Rows[xy[i]].Cells[xy[i + 1]].Selected = true;
		}

		static void OnDialog(Action<Form> act) {	// acts on the next modal dialog once it shows
			// ShowDialog blocks the caller, so the answer must be queued first; this timer ticks
			// on the UI thread inside the dialog's message loop and stops before acting, so it
			// acts once.
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate {
				foreach (Form d in Application.OpenForms)
					if (d.Modal) {
						t.Stop();
						act(d);
						return;
					}
			};
			t.Start();
		}

		[Fact]
		public void DigitsSetAndClearTheCurrentCell() {
			Key(0, 0, Keys.D5);
			Key(0, 1, Keys.NumPad7);
			Assert.Equal("5", Cell(0, 0));
			Assert.Equal(7, f.m_ds.Ds[0, 1]);
			Assert.False(f.m_ds.Dsb[0, 0]);
			Key(0, 0, Keys.Delete);
			Key(0, 1, Keys.Space);
			Assert.Equal("", Cell(0, 0) + Cell(0, 1));
		}

		[Fact]
		public void EditModeMakesGivensAsOneStepAndGivensRefuseOutsideIt() {
			Key(0, 0, Keys.D5);
			Key(0, 1, Keys.D6);
			f.miEditMode.PerformClick();
			Assert.True(f.m_ds.EditMode && f.m_ds.Dsb[0, 0] && f.m_ds.Dsb[0, 1]);
			Assert.Equal("&Undo Edit mode", f.miUndo.Text);
			f.miUndo.PerformClick();
			Assert.False(f.m_ds.Dsb[0, 0] || f.m_ds.Dsb[0, 1]);
			f.miRedo.PerformClick();
			Key(1, 1, Keys.D3);
			Assert.True(f.m_ds.Dsb[1, 1]);
			f.miEditMode.PerformClick();
			// After Redo, (0,0) is back in Dsb and (1,1) was entered in Edit mode, so outside it
			// the 4 and the Backspace are refused and "35" stays.
			Key(1, 1, Keys.D4);
			Key(0, 0, Keys.Back);
			Assert.Equal("35", Cell(1, 1) + Cell(0, 0));
		}

		[Fact]
		public void UndoRedoStepWithLabelsAndANewEntryDropsRedo() {
			Key(0, 0, Keys.D1);
			Key(0, 1, Keys.D2);
			f.miUndo.PerformClick();
			Assert.Equal("1", Cell(0, 0) + Cell(0, 1));
			Assert.True(f.miRedo.Enabled);
			Assert.Equal("&Redo Set", f.miRedo.Text);
			f.miUndo.PerformClick();
			Assert.False(f.miUndo.Enabled);
			f.miRedo.PerformClick();
			Assert.Equal("1", Cell(0, 0) + Cell(0, 1));
			// A fresh entry after an Undo drops the change that could be redone, so Redo is
			// disabled and (0,1) stays blank.
			Key(5, 5, Keys.D9);
			Assert.False(f.miRedo.Enabled);
			f.miRedo.PerformClick();	// disabled: does nothing
			Assert.Equal("", Cell(0, 1));
		}

		[Fact]
		public void SingleStepUndoesOneChangeAtATime() {
			// Both changes go under one EnterUndoTransaction, yet each Undo click takes back only
			// one of them.
			f.m_ds.EnterUndoTransaction();
			f.m_ds.SetXYN(0, 0, 1);
			f.m_ds.SetXYN(0, 1, 2);
			f.miUndo.PerformClick();
			Assert.Equal("1", Cell(0, 0) + Cell(0, 1));
			f.miUndo.PerformClick();
			Assert.Equal("", Cell(0, 0));
		}

		[Fact]
		public void ClearEmptiesTheSelectionButGivensAsOneStep() {
			f.miEditMode.PerformClick();
			Key(4, 4, Keys.D8);
			f.miEditMode.PerformClick();
			Key(4, 5, Keys.D6);
			Key(4, 6, Keys.D7);
			Select(4, 4, 4, 5, 4, 6);
			f.miClear.PerformClick();
			// The given 8 survives Clear, and one Undo brings back 6 and 7 together.
			Assert.Equal("8", Cell(4, 4) + Cell(4, 5) + Cell(4, 6));
			Assert.Equal("&Undo Clear Selected", f.miUndo.Text);
			f.miUndo.PerformClick();
			Assert.Equal("867", Cell(4, 4) + Cell(4, 5) + Cell(4, 6));
		}

		[Fact]
		public void CopyThenPasteBringsTheBoardBack() {
			Key(0, 0, Keys.D5);
			f.miEditMode.PerformClick();
			Key(8, 8, Keys.D9);
			int[,] board = f.m_ds.Ds;
			f.miCopy.PerformClick();
			// The first copied row is the 5 and eight tab-separated blanks, the form Read accepts.
			Assert.Equal("5\t\t\t\t\t\t\t\t", Clipboard.GetText().Replace("\r", "").Split('\n')[0]);
			f.miEditMode.PerformClick();
			f.NewGame();
			OnDialog(d => {
				((PasteForm)d).m_edit.Checked = true;
				((PasteForm)d).m_ok.PerformClick();
			});
			f.miPaste.PerformClick();
			Assert.Equal(board, f.m_ds.Ds);
			Assert.True(f.miEditMode.Checked && f.m_ds.EditMode);
		}

		[Fact]
		public void PasteReadsBothFormsAndRefusesOtherText() {
			string rows = "53..7....\n6..195...\n.98....6.\n8...6...3\n4..8.3..1\n7...2...6\n.6....28.\n...419..5\n....8.0 9\n";
			int[,] ds;
			Assert.True(PasteForm.Read(rows.Replace("\n", "\r\n"), out ds));
			Assert.Equal(new int[] { 5, 0, 9 }, new int[] { ds[0, 0], ds[8, 7], ds[8, 8] });
			Assert.True(PasteForm.Read(rows.Replace("53..7....", "5\t3\t\t\t7\t\t\t\t"), out ds));
			Assert.Equal(7, ds[0, 4]);
			// Refused in turn: no rows, a tenth row, eight cells, ten cells, a letter, and three
			// tab fields.
			foreach (string bad in new string[] { "", rows + "123456789", rows.Replace("53..7....", "53..7..."),
				rows.Replace("53..7....", "53..7...1."), rows.Replace('7', 'x'), rows.Replace("53..7....", "5\t3\t7") })
				Assert.False(PasteForm.Read(bad, out ds));
		}

		[Fact]
		public void SaveThenOpenBringsDigitsGivensAndUndoBack() {
			f.miEditMode.PerformClick();
			Key(1, 1, Keys.D7);
			f.miEditMode.PerformClick();
			Key(0, 0, Keys.D5);
			f.m_settings.LastFile = Path.GetTempFileName();
			f.Save();
			f.NewGame();
			f.OpenFile(f.m_settings.RecentFiles[1].ToString());
			Assert.Equal("57", Cell(0, 0) + Cell(1, 1));
			Assert.True(f.m_ds.Dsb[1, 1] && !f.m_ds.Dsb[0, 0]);
			f.miUndo.PerformClick();
			Assert.Equal("7", Cell(0, 0) + Cell(1, 1));
			DS other = new DS(null);	// a game saved on another machine comes without its undo list
			typeof(DS).GetField("_comp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(other, "another");
			other.SetXYN(1, 1, 4);
			f.m_settings.LastFile = Path.GetTempFileName();
			using (FileStream fs = File.Create(f.m_settings.LastFile))
				other.Serialize(fs);
			f.OpenFile(f.m_settings.LastFile);
			// The undo list does not come along with the other game's file, so Undo is disabled
			// and returns false.
			Assert.False(f.miUndo.Enabled || f.m_ds.Undo());
			Assert.Equal("4", Cell(1, 1));
		}

		[Fact]
		public void ForeignOrDamagedFileIsRefusedAndTheBoardKept() {
			Key(0, 0, Keys.D5);
			string game = f.m_settings.LastFile, foreign = Path.GetTempFileName(), damaged = Path.GetTempFileName();
			DS other = new DS(null);
			other.SetXYN(0, 0, 9);
			((ArrayList)typeof(DS).GetField("UndoList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(other)).Add(new Hashtable());	// DsBinder refuses it
			using (FileStream fs = File.Create(foreign))
				other.Serialize(fs);
			// A file cut to its first 200 bytes makes the damaged case.
			File.WriteAllBytes(damaged, File.ReadAllBytes(foreign).Take(200).ToArray());
			foreach (string file in new string[] { foreign, damaged }) {
				string msg = null;
				// Records the message box's caption and closes the box so OpenFile can return.
				OnDialog(d => { msg = d.Text; d.Close(); });
				f.OpenFile(file);
				Assert.Equal("SuDoKu", msg);
				// A refused file leaves the board, its display and LastFile as they were.
				Assert.Equal(5, f.m_ds.Ds[0, 0]);
				Assert.Equal("5", Cell(0, 0));
				Assert.Equal(game, f.m_settings.LastFile);
			}
		}

		[Fact]
		public void RecentFilesNewestFirstOpenFromTheMenuAndKeepTheirOrderOverARestart() {
			string a = Path.GetTempFileName(), b = Path.GetTempFileName();
			f.m_settings.LastFile = a;
			Key(0, 0, Keys.D1);
			f.Save();
			f.m_settings.LastFile = b;
			Key(0, 0, Keys.D2);
			f.Save();
			Assert.Equal(new object[] { b, a }, f.m_settings.RecentFiles.GetRange(0, 2).ToArray());
			Assert.Equal("&1 " + a, f.miRecent.DropDownItems[0].Text);
			// The first item shows entry 1, the older file a, and opening it makes a the newest.
			f.miRecent.DropDownItems[0].PerformClick();
			Assert.Equal("1", Cell(0, 0));
			// Invokes the close-time write by hand; a new AppSettings then reads the list back as
			// a, b.
			typeof(AppSettings).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.m_settings, null);	// the write at close
			Assert.Equal(new object[] { a, b }, new AppSettings().RecentFiles.GetRange(0, 2).ToArray());
		}
	}
}
