using System;
using System.Collections;

namespace SuDoKu
{
	/// One undo step: the cell changes entered under one description
	[Serializable]
	public class DsTransaction
	{
		public UNDO_TRANS_TYPE t;	// SINGLE undoes a change at a time, ALL the whole step
		public string descr;		// shown on the undo and redo menu items
		ArrayList m_list = new ArrayList();	// int[] {x, y, n, nnew, bn, bnnew} in the order entered
		int m_pos = 0;				// changes before m_pos are done, the rest undone

		public DsTransaction(UNDO_TRANS_TYPE t, string descr) {
			this.t = t;
			this.descr = descr;
		}

		public void AddUndo(int x, int y, int n, int nnew, bool bn, bool bnnew) {
			// A new change drops every undone change first, so Redo can never replay changes
			// recorded before it over the top of it.
			ClearRedo();
			m_list.Add(new int[] { x, y, n, nnew, bn ? 1 : 0, bnnew ? 1 : 0 });
			m_pos++;
		}

		public void ClearRedo() {	// drop the undone changes
			m_list.RemoveRange(m_pos, m_list.Count - m_pos);
		}

		public bool CanUndo() {
			return m_pos > 0;
		}

		public bool CanRedo() {
			return m_pos < m_list.Count;
		}

		public bool Undo(out int x, out int y, out int n, out bool bn) {	// last done change, old value
			// Undo steps back before reading and takes the old value (k 2: n and bn); Redo reads
			// at m_pos and then advances.
			return Get(CanUndo() ? --m_pos : -1, 2, out x, out y, out n, out bn);
		}

		public bool Redo(out int x, out int y, out int n, out bool bn) {	// first undone change, new value
			return Get(CanRedo() ? m_pos++ : -1, 3, out x, out y, out n, out bn);
		}

		/// <summary>
		/// A negative i means nothing to undo or redo: all outs are zero or false and the result is
		/// false.
		/// </summary>
		bool Get(int i, int k, out int x, out int y, out int n, out bool bn) {
			x = y = n = 0;
			bn = false;
			if (i < 0)
				return false;
			int[] c = (int[])m_list[i];
			x = c[0];
			y = c[1];
			n = c[k];
			// k 2 reads bn from c[4]; k 3 reads bnnew from c[5].
			bn = (c[k + 2] != 0);
			return true;
		}
	}
}
