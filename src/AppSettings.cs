/*
 * Keeps the list of recently opened game files, shows it in a Recent menu and stores it in the
 * current user's registry. The constructor loads the saved list through the LastFile setter, which
 * puts the newest name first. DrawMenu lists every entry except that first one, and the finalizer
 * writes the list back.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Security.Principal;


namespace SuDoKu
{
	public class AppSettings
	{
		const string mykey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSaveMRU\abs";
		const string mruname = @"MRUList";
		const int maxhistory = 10;


		/// <summary>
		/// Picks the first name that is not yet taken in the working directory: absudoku.abs, then
		/// absudoku1.abs, absudoku2.abs and so on.
		/// </summary>
		public static string NewName() {			// Static
			string s = "absudoku";
			string e = ".abs";
			int i = 1;
			string n = s + e;
			while (System.IO.File.Exists(n))
				n = s + i++ + e;
			return n;
		}
		string deffile = NewName();

		ToolStripMenuItem mi = null;

		public ArrayList RecentFiles = new ArrayList();
		string m_LastFile = "";

		public AppSettings() {		// Read from MRU list
			RegistryKey myReg = null;
			LastFile = deffile;
			try {
				myReg = Registry.CurrentUser.CreateSubKey(mykey, RegistryKeyPermissionCheck.ReadSubTree);
				object o = myReg.GetValue(mruname, "");
				string s = o.ToString();
				char[] chars = s.ToCharArray();
				// Walks the order letters backwards because each LastFile assignment moves its
				// name to the front, so the first letter's file ends up first. A letter with no
				// stored value gives deffile.
				for (int i = chars.Length - 1; i >= 0; i--) {
					o = myReg.GetValue(chars[i].ToString(), deffile);
					s = o.ToString();
					if (s != "")
						LastFile = s;
				}

			} catch (SystemException) {
			} finally {
				if (myReg != null)
					myReg.Close();
			}
		}

		/// <summary>
		/// Each name is stored under the next letter from 'a', and MRUList holds those letters in
		/// list order.
		/// </summary>
		~AppSettings() {		// Write to MRU list
			RegistryKey myReg = null;
			try {
				myReg = Registry.CurrentUser.CreateSubKey(mykey);
				char c = 'a';
				string list = "";
				foreach (string sname in RecentFiles) {
					myReg.SetValue(c.ToString(), sname);
					list += c.ToString();
					c++;
				}
				myReg.SetValue(mruname, list);
			} catch (SystemException excep1) {
				excep1.ToString();	// GET rid of it
			} finally {
				if (myReg != null)
					myReg.Close();
			}
		}

		public ToolStripMenuItem menuRecent {
			set {
				mi = value;
				DrawMenu();
			}
		}

		public void DrawMenu() {
			if (mi == null)
				return;
			// Entry 0 is the open file and is not listed, so a list with fewer than two entries
			// leaves nothing to show.
			if (RecentFiles.Count < 2) {
				mi.Enabled = false;
				return;
			}
				mi.Enabled = true;
			try {
				int i = 0;
				for (i = 0; i < RecentFiles.Count - 1; i++) {
					// Menu item i shows file i + 1 with accelerator &(i + 1). If there are too few
					// drop-down items, the resulting exception is ignored.
					mi.DropDownItems[i].Text = "&" + (i + 1) + " " + RecentFiles[i + 1].ToString();
					mi.DropDownItems[i].Visible = true;
				}
				for (; i < mi.DropDownItems.Count; i++) {
					mi.DropDownItems[i].Visible = false;
				}
			} catch (SystemException) {
			}
		}

		/// <summary>
		/// Builds value followed by older names that differ from it, ignoring case, and still exist
		/// on disk. The break comes after the eleventh name is added, so at most 11 entries are
		/// kept.
		/// </summary>
		public string LastFile {
			set {
				ArrayList b = new ArrayList();
				b.Add(value);
				int n = 1;
				foreach (string s in RecentFiles) {
					if ((value.ToLower() != s.ToLower()) && (File.Exists(s))) {
						n++;
						b.Add(s);
						if (n > maxhistory)
							break;
					}
				}
				RecentFiles = b;
				m_LastFile = value;
				DrawMenu();
			}
			get { return m_LastFile; }
		}
	}
}
