/*
 * A modal dialog that starts with the clipboard text and an Edit mode box, lets the user edit
 * both, and on OK parses the text with Read; a failed parse keeps the dialog open with a message.
 * The three-argument ShowDialog fills the box, runs the dialog and hands back the parsed board and
 * the box's state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SuDoKu
{
	/// Shows the clipboard text for editing and reads the board from it
	public class PasteForm : Form
	{
		internal TextBox m_text = new TextBox();
		internal CheckBox m_edit = new CheckBox();
		internal Button m_ok = new Button();
		Button m_cancel = new Button();
		int[,] m_ds = null;

		public PasteForm() {
			Text = "Paste";
			m_text.Multiline = true;
			m_text.AcceptsReturn = true;
			m_text.AcceptsTab = true;
			m_text.WordWrap = false;
			m_text.ScrollBars = ScrollBars.Both;
			m_text.Font = new Font(FontFamily.GenericMonospace, 10);
			m_text.SetBounds(8, 8, 300, 200);
			m_edit.Text = "&Edit mode";
			m_edit.SetBounds(8, 216, 120, 24);
			m_ok.Text = "OK";
			m_ok.SetBounds(152, 216, 75, 24);
			m_ok.Click += delegate {
				if (Read(m_text.Text, out m_ds))
					DialogResult = DialogResult.OK;
				else
					MessageBox.Show(this, "Paste needs 9 rows of 9 cells: digits, or '.', '0' or a space for a blank.", Text);
			};
			m_cancel.Text = "Cancel";
			m_cancel.DialogResult = DialogResult.Cancel;
			m_cancel.SetBounds(233, 216, 75, 24);
			CancelButton = m_cancel;
			Controls.AddRange(new Control[] { m_text, m_edit, m_ok, m_cancel });
			ClientSize = new Size(316, 248);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		public DialogResult ShowDialog(IWin32Window owner, out int[,] ds, ref bool editMode) {
			try {
				// A clipboard held by another program throws here; the box then stays empty.
				m_text.Text = Clipboard.GetText();
			} catch (SystemException) {
			}
			m_edit.Checked = editMode;
			DialogResult r = ShowDialog(owner);
			// Callers should rely on ds only when the result is OK; it is null when OK was never
			// clicked.
			ds = m_ds;
			editMode = m_edit.Checked;
			return r;
		}

		/// 9 rows of 9 cells: tab separated as DS.CopyAll writes them, or 9 characters
		internal static bool Read(string text, out int[,] ds) {
			ds = new int[9, 9];
			int x = 0;
			// Dropping \r lets Windows line ends split like \n; blank lines are skipped and do not
			// count as rows.
			foreach (string l in text.Replace("\r", "").Split('\n')) {
				if (l.Length == 0)
					continue;
				// A tab marks the copied form, where "5\t3\t\t\t7\t\t\t\t" gives 9 fields;
				// otherwise each character is a cell, so "53..7...." also gives 9.
				string[] cells = l.Contains("\t") ? l.Split('\t') : Array.ConvertAll(l.ToCharArray(), c => c.ToString());
				// x >= 9 refuses a tenth row, and the final x == 9 refuses fewer than nine.
				if ((x >= 9) || (cells.Length != 9))
					return false;
				for (int y = 0; y < 9; y++) {
					string c = cells[y].Trim();	// '', '.', '0' or ' ' is a blank cell
					if ((c == "") || (c == "."))
						c = "0";
					if ((c.Length != 1) || (c[0] < '0') || (c[0] > '9'))
						return false;
					ds[x, y] = c[0] - '0';
				}
				x++;
			}
			return x == 9;
		}
	}
}
