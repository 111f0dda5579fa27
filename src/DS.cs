/*
 * Holds a 9×9 Sudoku board, marks which cells are fixed givens, mirrors both into a DataGridView
 * and keeps a grouped undo/redo history. Every cell change goes through SetXYN, which refuses
 * givens outside edit mode and records the old and new state in a DsTransaction. A caller arms a
 * new group with EnterUndoTransaction. AddUndo appends that group at the cursor upos on the first
 * change, and later changes go into the same group until the next arm. Undo and Redo replay groups
 * through SetXYN with skipundo set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;

namespace SuDoKu
{
	[Serializable]
	public class DS
	{
		/// size of Sudoku grid
		const int sz = 9;
		/// <summary>
		/// Groups in order; upos counts those before the cursor, so UndoList[upos - 1] is the group
		/// Undo and Redo act on.
		/// </summary>
		ArrayList UndoList = new ArrayList();
		int[,] m_ds = new int[sz,sz];		// values
		[NonSerialized]
		DsTransaction m_transaction = new DsTransaction(UNDO_TRANS_TYPE.SINGLE, "Set");
		/// <summary>
		/// Machine and user name saved with the game; Deserialize keeps the saved history only when
		/// both match.
		/// </summary>
		string _comp = "";
		string _usr = "";
		bool[,] m_dsb = new bool[sz,sz];	// is legal
		int upos = 0;				// undo pos in u array
		[NonSerialized]
		private SetControls _canUndo = null;	// call back to set undo button 
		[NonSerialized]
		private SetControls _canRedo = null;	// call back to set redo button 
		int m_x = 0;
		int m_y = 0;
		int m_n = 0;                                        
		[NonSerialized]
		private bool m_bEditMode;
		[NonSerialized] 
		private System.Windows.Forms.DataGridView grid = null;

		/// <summary>
		/// Replacing the board starts a fresh history and makes every nonzero value a given. The
		/// getter returns a copy, so changes made to it do not reach the board.
		/// </summary>
		public int[,] Ds {
			set {
                UndoList.Clear();
				upos = 0;
				EnterUndoTransaction();
				CanRedo();
				CanUndo();
				m_ds = (int[,])value.Clone();
				InitDSA();
				PopulateGrid();
			}
			get {
				return (int[,])m_ds.Clone();
			}
		}

		public bool[,] Dsb {
			set {
				m_dsb = value;
			}
			get {
				return m_dsb;// this is NOT A CLONE   
			}
		}

		public int X {
			get {
				return m_x;
			}
		}

		public int Y {
			get {
				return m_y;
			}
		}

		public int N {
			get {
				return m_n;
			}
		}

		public bool EditMode {		// ADD UNDO TRANSACTION  
			set {                                             
				m_bEditMode = value;
				// Rewriting each cell with its own value turns every filled cell into a given.
				// Those flag changes form one ALL group, so a single Undo reverts them; turning
				// the mode off changes no flags.
				if (value) {
					EnterUndoTransaction(UNDO_TRANS_TYPE.ALL, "Edit mode");
					System.Windows.Forms.DataGridViewCell cc = null;
					if (grid != null)
						cc = grid.CurrentCell;
					for (int x = 0; x < sz; x++)
					for (int  y = 0; y < sz; y++) 
						SetXYN(x, y, m_ds[x, y]);
					// SetXYN moves the current cell, so the cell saved before the loop is put
					// back.
					if (cc != null)
						grid.CurrentCell = cc;
					EnterUndoTransaction();
				}
			}
			get {
				return m_bEditMode;
			}
		}

		public void EnterUndoTransaction() {		// ADD UNDO TRANSACTION
			EnterUndoTransaction(UNDO_TRANS_TYPE.SINGLE, "Set");
		}

		public void EnterUndoTransaction(UNDO_TRANS_TYPE t, string s) {		// ADD UNDO TRANSACTION
			m_transaction = new DsTransaction(t, s);
		}

		void LeaveUndoTransaction() {
			m_transaction = null;
		}

		/// <summary>
		/// Before the armed group is appended, everything past the cursor is removed, so an edit
		/// made after an Undo discards the undone groups.
		/// </summary>
		void AddUndo(int x, int y, int n, int nnew, bool bn, bool bnnew) {
			if (m_transaction != null) {
				if (upos > 0)
					((DsTransaction)UndoList[upos-1]).ClearRedo();
				UndoList.RemoveRange(upos, UndoList.Count-upos);
				upos++;
				UndoList.Add(m_transaction);
				m_transaction = null;
			}

			((DsTransaction)UndoList[upos-1]).AddUndo(x, y, n, nnew, bn, bnnew);
			CanUndo();
			CanRedo();
		}

		/// <summary>
		/// Searches back from the cursor for the nearest group with something left to undo and
		/// passes its description to the undo callback.
		/// </summary>
		bool CanUndo() {
			string undescr = "";
			bool b = false;
			if (upos > 0) {
				int i = upos;
				while (i > 0) {
					i--;
					DsTransaction trans;
					trans = (DsTransaction)UndoList[i];
					b = trans.CanUndo();
					if (b) {
						undescr = trans.descr;
						break;
					}
				}
			}
			if (_canUndo != null)
				_canUndo(b, undescr);
			return b;
		}

		/// <summary>
		/// Searches forward from UndoList[upos - 1] for the first group that can be redone and
		/// reports it to the redo callback.
		/// </summary>
		bool CanRedo() {
			string redescr = "";
			bool b = false;
			if (upos > 0) {
				for (int i = upos-1; i < UndoList.Count; i++) {
					DsTransaction trans;
					trans = (DsTransaction)UndoList[i];
					b = trans.CanRedo();
					if (b) {
						redescr = trans.descr;
						break;
					}
				}
			}
			if (_canRedo != null)
				_canRedo(b, redescr);
			return b;
		}

		public bool Undo() {
			bool ret = false;
			bool b = false;
			if (upos < 1)
				return ret;
			int x, y, n;
			bool  bn;
			// A SINGLE group restores one change per call. An ALL group is drained in the inner
			// loop. A group with nothing left moves the cursor back, and the next earlier group is
			// tried.
			while (upos > 0) {
				DsTransaction trans = (DsTransaction) UndoList[upos-1];
				do {
					b = trans.Undo(out x, out y, out n, out bn);
					if (b) {
						ret = true;
						SetXYN(x, y, n, bn, true);
						if (trans.t == UNDO_TRANS_TYPE.SINGLE) {
							CanRedo();
							CanUndo();
							return ret;
						}
					}
				} while (b);
				// After an ALL group the cursor steps back, but never below 1.
				if (ret) {
					if (upos > 1)
						upos--;		// can restore on start of 0
					CanRedo();
					CanUndo();
					return ret;
				}
				upos--;
			}

			// The cursor reached 0 with nothing undone and is put back to 1.
			upos++;
			CanRedo();
			CanUndo();
			return false;
		}

		public bool Redo() {
			bool ret = false;
			bool b = false;
			if (upos < 1)
				return ret;
			int x, y, n;
			bool  bn;
			// Works like Undo going forward: after an ALL group is redone, the cursor advances
			// unless it is already at the last group.
			while (upos <= UndoList.Count) {
				DsTransaction trans = (DsTransaction) UndoList[upos-1];
				do {
					b = trans.Redo(out x, out y, out n, out bn);
					if (b) {
						ret = true;
						SetXYN(x, y, n, bn, true);
						if (trans.t == UNDO_TRANS_TYPE.SINGLE) {
							CanRedo();
							CanUndo();
							return ret;
						}
					}
				} while (b);
				if (ret) {
					if (upos < UndoList.Count)
						upos++;		// can undo first 1
					break;
				}
				upos++;
			}
			CanRedo();
			CanUndo();
			return false;
		}

		public void ShowToolTip(string msg) {
			if (grid == null)
				return;
			ToolTip tt = new ToolTip();
			tt.UseFading = true;
			tt.IsBalloon = true;
			tt.ToolTipIcon = ToolTipIcon.Error;
			tt.ToolTipTitle = "error:";
			// The balloon appears at the horizontal centre and bottom edge of the current cell,
			// measured in the grid's parent.
			tt.Show( msg, grid.Parent, getcx(grid.CurrentCell), getcy(grid.CurrentCell), 1);
			tt.Show( msg, grid.Parent, getcx(grid.CurrentCell), getcy(grid.CurrentCell), 2000);
		}

		public void InitDSA() {
			for (int x = 0; x < sz; x++) {
				for (int  y= 0; y < sz; y++) {
					m_dsb[x,y] = (m_ds[x, y] != 0);
				}
			}
		}

		/// <summary>
		/// Only moves the cursor, with x as the row and y as the column. Out-of-range values return
		/// false and change nothing.
		/// </summary>
		public bool SetXYN(int x, int y) {
			bool b = false;
			if ((x < 0) || (x >= sz))
				return b;
			if ((y < 0) || (y >= sz))
				return b;
			m_x = x;
			m_y = y;
			b = true;
			if (grid == null)
				return b;
			grid.CurrentCell = grid.Rows[x].Cells[y];
			grid.CurrentCell.Selected = true;
			return true;
		}

		public bool SetXYN(System.Windows.Forms.DataGridViewCell c, int n) {
			return SetXYN(c.RowIndex, c.ColumnIndex, n);
		}

		public bool SetXYN(int x, int y, int n) {
			return SetXYN(x, y, n, false, false);
		}

		/// <summary>
		/// n runs from 0 to 9, and 0 shows as an empty cell. With skipundo, as Undo and Redo use
		/// it, the given flag is set to bn and nothing is recorded. Otherwise edit mode makes any
		/// nonzero value a given, and play mode refuses givens: putting 3 into a given 5 returns
		/// false. A change is recorded only if the value or the flag differs.
		/// </summary>
		public bool SetXYN(int x, int y, int n, bool bn, bool skipundo) {
			bool b = false;
			if ((x < 0) || (x >= sz))
				return b;
			if ((y < 0) || (y >= sz))
				return b;
			if ((n < 0) || (n > sz))
				return b;
			string s = "";
			if (n != 0)
				s = n.ToString();
			int sn = m_ds[x, y];
			bool bb = m_dsb[x, y];
			if (skipundo)
				m_dsb[x, y] = bn;
			else {
				if (m_bEditMode) {
					m_dsb[x, y] = (n != 0);
				} else {
					if (m_dsb[x, y])
						return b;
				}
				if ((n != sn) || (bb != m_dsb[x, y]))
					AddUndo(x, y, sn, n, bb, m_dsb[x, y]);
			}
			b = true;
			m_ds[x, y] = n;
			if (grid == null)
				return b;
			System.Windows.Forms.DataGridViewCell cl = grid.Rows[x].Cells[y];
			// Givens take the grid's default style; other cells take the row template's style.
			if (m_dsb[x, y])
				cl.Style = grid.DefaultCellStyle;
			else
				cl.Style = grid.RowTemplate.DefaultCellStyle;
			cl.Value = s;
			grid.CurrentCell = cl;

			return b;
		}

		void DsInit(System.Windows.Forms.DataGridView d) {
			grid = d;
			InitGrid();
			CanUndo();
			CanRedo();
			// Saved with the game for the history check in Deserialize.
			_comp = System.Environment.MachineName;
			_usr = System.Environment.UserName;
		}

		public DS(System.Windows.Forms.DataGridView d, SetControls cUndo, SetControls cRedo) {
			_canUndo = cUndo;
			_canRedo = cRedo;
			DsInit(d);
		}

		public DS(System.Windows.Forms.DataGridView d) {
			DsInit(d);
		}

		public void Serialize(System.IO.Stream fs) {
			BinaryFormatter b = new BinaryFormatter();
			b.Serialize(fs, this);
		}

		/// <summary>
		/// Fields are copied into this instance, so the grid and the callbacks stay attached.
		/// </summary>
		public void Deserialize(System.IO.Stream fs) {
			BinaryFormatter b = new BinaryFormatter();
			b.Binder = new DsBinder();
			object o = b.Deserialize(fs);
			m_ds = ((DS)o).m_ds;
			m_dsb = ((DS)o).m_dsb;
			m_x = ((DS)o).m_x;
			m_y = ((DS)o).m_y;
			m_n = ((DS)o).m_n;
			if ((upos >= 0) && (((DS)o)._comp == _comp) && (((DS)o)._usr == _usr)) {
				UndoList = ((DS)o).UndoList;
				upos = ((DS)o).upos;
			} else {		// another machine's or user's game: the open game's undo list doesn't fit it
				UndoList.Clear();
				upos = 0;
			}
			CanUndo();
			CanRedo();
			PopulateGrid();	// copy m_ds to grid
		}

		/// <summary>
		/// A clipboard error counts as nothing to paste.
		/// </summary>
		public bool canPaste() {
			bool b = false;
			try {
				b = System.Windows.Forms.Clipboard.ContainsText();
			} catch (SystemException) {
			}
			return b;
		}

		/// <summary>
		/// On OK the pasted board replaces the current one through Ds, which clears the history.
		/// The edit flag is set directly, so no edit-mode group is recorded.
		/// </summary>
		public bool PasteAll() {
			PasteForm p = new PasteForm();
			int[,] ds;
			bool b = m_bEditMode;
			if (p.ShowDialog(grid.Parent, out ds, ref b) == System.Windows.Forms.DialogResult.OK) {
				Ds = ds;
				m_bEditMode = b;
			}
			return m_bEditMode;
		}

		/// <summary>
		/// Selects every cell so the whole board is copied without headers, then restores the
		/// earlier selection.
		/// </summary>
		public void CopyAll() {
			if (grid == null)
				return;
			try {
				System.Windows.Forms.DataGridViewSelectedCellCollection dgd = grid.SelectedCells;
				grid.SelectAll();
				Clipboard.SetDataObject(grid.GetClipboardContent());
				foreach (System.Windows.Forms.DataGridViewCell d in grid.SelectedCells) {
					d.Selected = false;
				}
				foreach (System.Windows.Forms.DataGridViewCell d in dgd) {
					d.Selected = true;
				}
			} catch (System.Runtime.InteropServices.ExternalException) {
			}
		}

		public void ClearSelected() {
			if (grid == null)
				return;
			System.Windows.Forms.DataGridViewCell cc = grid.CurrentCell;
			// All clears form one undoable group; in play mode, selected givens stay as they are.
			EnterUndoTransaction(UNDO_TRANS_TYPE.ALL, "Clear Selected");
			foreach (System.Windows.Forms.DataGridViewTextBoxCell c in grid.SelectedCells) {
				SetXYN(c, 0);
			}
			grid.CurrentCell = cc;
			EnterUndoTransaction();
		}
	
		/// <summary>
		/// Columns are as wide as rows are tall, and after columns and rows 2 and 5 the divider
		/// grows by one pixel to mark the 3×3 boxes. The sums size the control: with 20-pixel rows
		/// and no other dividers, the width is 1 + 9×20 + 2 = 183.
		/// </summary>
		void InitGrid() {
			if (grid == null)
				return;
			int x = 1;	// 1 pixel to cover line on left as start, width
			int y = 1;	// 1 pixel to cover line on left as start, height
			grid.Columns.Clear();
			for (int i = 0; i < sz; i++) {
				grid.Columns.Add("", "");
				grid.Columns[i].Width = grid.RowTemplate.Height;
				if (((i%3) == 2) && (i != 8))
					grid.Columns[i].DividerWidth += 1;
				x += grid.Columns[i].Width + grid.Columns[i].DividerWidth;
			}
			grid.Rows.Clear();
			for (int j = 0; j < sz; j++) {
				grid.Rows.Add(1);
				if (((j%3) == 2) && (j != 8))
					grid.Rows[j].DividerHeight += 1;
				y += grid.Rows[j].Height + grid.Rows[j].DividerHeight;
			}
			grid.Width = x;	// set these after adding column as layout changes with size !!!!!!
			grid.Height = y;
			grid.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
		}

		/// <summary>
		/// Returns the bottom edge of the cell's row, ignoring dividers. For example, grid top 10,
		/// row height 20 and row 2 give 10 + 40 + 20 = 70.
		/// </summary>
		public int getcy(System.Windows.Forms.DataGridViewCell c) {
			if (grid == null)
				return 0;
			int y = 0;
			int x = grid.Location.Y;

			for (y = 0; y < c.RowIndex; y++)
				x += grid.Rows[y].Height;
			return x + grid.Rows[y].Height;
		}

		/// <summary>
		/// Returns the horizontal centre of the cell: the widths of the columns before it plus half
		/// its own.
		/// </summary>
		public int getcx(System.Windows.Forms.DataGridViewCell c) {
			if (grid == null)
				return 0;
			int y = 0;
			int x = grid.Location.X;

			for (y = 0; y < c.ColumnIndex; y++)
				x += grid.Rows[0].Cells[y].Size.Width;
			return x + grid.Rows[0].Cells[y].Size.Width / 2;
		}

		/// <summary>
		/// Copies every value and style into the grid, showing 0 as empty.
		/// </summary>
		void PopulateGrid() {
			if (grid == null)
				return;

			for (int x = 0; x < sz; x++) {
				for (int y = 0; y < sz; y++) {
					System.Windows.Forms.DataGridViewCell cl = grid.Rows[x].Cells[y];
					if (m_dsb[x, y]) {
						cl.Style = grid.DefaultCellStyle;
					} else {
						cl.Style = grid.RowTemplate.DefaultCellStyle;
					}
					if (m_ds[x, y] != 0)
						cl.Value = m_ds[x, y];
					else
						cl.Value = "";
					cl.Selected = false;				// unselect ALL (fill has select all on it)
				}
			}
		}
	}

	/// Restricts what a saved game file may instantiate
	sealed class DsBinder : SerializationBinder
	{
		/// <summary>
		/// Throws SerializationException for any type that is not allowed, which stops Deserialize.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName) {
			Type t = Type.GetType(typeName + ", " + assemblyName);
			if ((t == null) || !IsAllowed(t))
				throw new SerializationException("Type not allowed: " + typeName);
			return t;
		}

		/// <summary>
		/// Allows arrays of allowed elements, types from this assembly, primitives, string,
		/// ArrayList, and List&lt;T&gt; of an allowed T.
		/// </summary>
		static bool IsAllowed(Type t) {
			if (t.IsArray)
				return IsAllowed(t.GetElementType());
			if (t.Assembly == typeof(DS).Assembly)
				return true;
			if (t.IsPrimitive || (t == typeof(string)) || (t == typeof(ArrayList)))
				return true;
			if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>))) {
				foreach (Type a in t.GetGenericArguments())
					if (!IsAllowed(a))
						return false;
				return true;
			}
			return false;
		}
	}
}
