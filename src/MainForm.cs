/*
 * Builds the game window: a File and an Edit menu over a read-only DataGridView, with m_ds made
 * from the grid and two callbacks that relabel and enable Undo and Redo. Keys on the grid and the
 * Edit commands go to m_ds, and the File commands move the game between m_ds and the file named by
 * m_settings.LastFile. NewGame, SaveAs and a successful OpenFile are the places here that change
 * that name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SuDoKu
{
	/// The main window: the menu and the board
	public class MainForm : Form
	{
		const string filter = "SuDoKu games (*.abs)|*.abs";
		internal DataGridView grid = new DataGridView();
		internal DS m_ds;
		internal AppSettings m_settings = new AppSettings();
		internal ToolStripMenuItem miUndo, miRedo, miCopy, miPaste, miClear, miEditMode, miRecent;

		public MainForm() {
			Text = "SuDoKu";
			MenuStrip menu = new MenuStrip();
			miRecent = new ToolStripMenuItem("&Recent files");
			// Ten slots are made up front, and item i−1 opens RecentFiles[i], so entry 0 never
			// gets an item; after saving a then b the list starts b, a, and the first item,
			// labelled with a, opens a.
			for (int i = 1; i <= 10; i++) {		// one item a recent file that DrawMenu can show
				// Copied on each pass because the delegates capture a for-loop variable once for
				// the whole loop; without the copy every item would read RecentFiles[11].
				int k = i;
				miRecent.DropDownItems.Add("", null, delegate { OpenFile(m_settings.RecentFiles[k].ToString()); });
			}
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.AddRange(new ToolStripItem[] {
				Item("&New", Keys.Control | Keys.N, delegate { NewGame(); }),
				Item("&Open...", Keys.Control | Keys.O, delegate { Open(); }),
				Item("&Save", Keys.Control | Keys.S, delegate { Save(); }),
				Item("Save &As...", Keys.None, delegate { SaveAs(); }),
				miRecent,
				new ToolStripSeparator(),
				Item("E&xit", Keys.None, delegate { Close(); }) });
			ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
			edit.DropDownItems.AddRange(new ToolStripItem[] {
				miUndo = Item("&Undo", Keys.Control | Keys.Z, delegate { m_ds.Undo(); }),
				miRedo = Item("&Redo", Keys.Control | Keys.Y, delegate { m_ds.Redo(); }),
				new ToolStripSeparator(),
				miCopy = Item("&Copy", Keys.Control | Keys.C, delegate { m_ds.CopyAll(); CheckPaste(); }),
				miPaste = Item("&Paste...", Keys.Control | Keys.V, delegate { miEditMode.Checked = m_ds.PasteAll(); }),
				miClear = Item("C&lear", Keys.None, delegate { m_ds.ClearSelected(); }),
				new ToolStripSeparator(),
				miEditMode = Item("&Edit mode", Keys.Control | Keys.E, delegate { m_ds.EditMode = miEditMode.Checked; }) });
			// With CheckOnClick the check mark flips before Click runs, so the handler hands m_ds
			// the new state.
			miEditMode.CheckOnClick = true;
			// The clipboard can change while the app is in the background, so Paste is checked
			// again whenever the Edit menu opens or the window is activated.
			edit.DropDownOpening += delegate { CheckPaste(); };
			Activated += delegate { CheckPaste(); };
			menu.Items.AddRange(new ToolStripItem[] { file, edit });

			grid.RowHeadersVisible = false;
			grid.ColumnHeadersVisible = false;
			grid.AllowUserToAddRows = false;
			grid.AllowUserToResizeColumns = false;
			grid.AllowUserToResizeRows = false;
			grid.MultiSelect = true;
			grid.ReadOnly = true;		// DS writes the cells
			grid.ScrollBars = ScrollBars.None;
			grid.BorderStyle = BorderStyle.None;
			grid.RowTemplate.Height = 40;	// cell size
			grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			grid.DefaultCellStyle.Font = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold);	// givens
			grid.RowTemplate.DefaultCellStyle.Font = new Font(FontFamily.GenericSansSerif, 18);	// the player's digits
			grid.RowTemplate.DefaultCellStyle.ForeColor = Color.Blue;
			grid.KeyDown += grid_KeyDown;
			grid.Location = new Point(0, menu.PreferredSize.Height);
			Controls.Add(grid);
			Controls.Add(menu);
			MainMenuStrip = menu;
			// Each callback receives an enabled flag and a step description; SetItem turns, for
			// example, (true, "Edit mode") into an enabled "&Undo Edit mode".
			m_ds = new DS(grid, delegate(bool b, string s) { SetItem(miUndo, "&Undo", b, s); },
				delegate(bool b, string s) { SetItem(miRedo, "&Redo", b, s); });
			// Read after m_ds is built, so the window fits the grid as it then stands; the fixed
			// border and the missing maximize box keep that size.
			ClientSize = new Size(grid.Right, grid.Bottom);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			m_settings.menuRecent = miRecent;
			if (File.Exists(m_settings.LastFile))
				OpenFile(m_settings.LastFile);		// the last game comes back
		}

		static ToolStripMenuItem Item(string text, Keys keys, EventHandler click) {
			ToolStripMenuItem mi = new ToolStripMenuItem(text, null, click);
			mi.ShortcutKeys = keys;
			return mi;
		}

		static void SetItem(ToolStripMenuItem mi, string text, bool bEnabled, string descr) {
			mi.Enabled = bEnabled;
			mi.Text = text + " " + descr;
		}

		void CheckPaste() {
			miPaste.Enabled = m_ds.canPaste();
		}

		internal void grid_KeyDown(object sender, KeyEventArgs e) {	// 1-9 set the current cell; 0, Delete, Backspace, Space clear it
			int n = -1;
			if ((e.KeyCode >= Keys.D0) && (e.KeyCode <= Keys.D9))
				n = e.KeyCode - Keys.D0;
			else if ((e.KeyCode >= Keys.NumPad0) && (e.KeyCode <= Keys.NumPad9))
				n = e.KeyCode - Keys.NumPad0;
			else if ((e.KeyCode == Keys.Delete) || (e.KeyCode == Keys.Back) || (e.KeyCode == Keys.Space))
				n = 0;
			// Other keys, any modifier such as Ctrl or Shift, or no current cell leave the key
			// alone; NumPad7 gives n = 7 and Delete gives 0.
			if ((n < 0) || (e.Modifiers != Keys.None) || (grid.CurrentCell == null))
				return;
			e.Handled = true;
			// Each key press opens its own undo step, so two digits typed take two Undo clicks to
			// take back.
			m_ds.EnterUndoTransaction();
			if (!m_ds.SetXYN(grid.CurrentCell, n))
				m_ds.ShowToolTip("A given cell: switch on Edit mode to change it.");
		}

		internal void NewGame() {
			// An all-zero 9 by 9 array is the empty board.
			m_ds.Ds = new int[9, 9];
			m_settings.LastFile = AppSettings.NewName();	// never overwrites a saved game
		}

		internal void Save() {
			using (FileStream fs = File.Create(m_settings.LastFile))
				m_ds.Serialize(fs);
		}

		void SaveAs() {
			SaveFileDialog d = new SaveFileDialog();
			d.Filter = filter;
			d.FileName = m_settings.LastFile;
			if (d.ShowDialog(this) != DialogResult.OK)
				return;
			m_settings.LastFile = d.FileName;
			Save();
		}

		void Open() {
			OpenFileDialog d = new OpenFileDialog();
			d.Filter = filter;
			if (d.ShowDialog(this) == DialogResult.OK)
				OpenFile(d.FileName);
		}

		internal void OpenFile(string name) {
			try {
				using (FileStream fs = File.OpenRead(name))
					m_ds.Deserialize(fs);
				// Reached only when Deserialize did not throw, so a refused file keeps the
				// previous name.
				m_settings.LastFile = name;
			} catch (SystemException ex) {
				MessageBox.Show(this, name + " is not a SuDoKu game: " + ex.Message, Text);
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e) {
			m_settings = null;		// ~AppSettings writes the recent list while the runtime can
			GC.Collect();
			GC.WaitForPendingFinalizers();
			base.OnFormClosed(e);
		}
	}
}
