/*
 * Shows recently used contact addresses in a one-column list and stores them, newest first, in an
 * encrypted XML file under the application base path. The constructor calls LoadHistory, which
 * decrypts and deserializes the file into a static HistoryPersister shared by every picker. It
 * then lists one AppListViewItem per HistoryItem, with the HistoryItem in the item's Tag.
 * UpdateHistory merges addresses from typed text into that shared array and rebuilds the list, and
 * SaveHistory writes the listed items back through the same persister. Show resets the navigation
 * flag, so the first SelectNext or SelectPrevious afterwards lands on the first or last row.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace zendeNex.Controls
{
	public class AppHistoryPicker : ListView
	{
		public AppHistoryPicker()
		{
			_columnContacts = new ColumnHeader();
			_columnContacts.Text = "Contacts";
			Columns.Add(_columnContacts);

			this.Font = new Font("Tahoma", 9, FontStyle.Regular);
			Activation = ItemActivation.OneClick;
			HeaderStyle = ColumnHeaderStyle.None;
			FullRowSelect = true;
			View = View.Details;		

			LoadHistory();
			
			AppListViewItem item;
			foreach (HistoryItem hi in _HistoryPersister.HistoryArray)
			{
				item = new AppListViewItem(hi.ToString());
				item.Tag = hi;
				Items.Add(item);
			}
		}

		/// <summary>
		/// The getter returns 0 both when the first row is selected and when nothing is. The setter
		/// clears every selection first, so an out-of-range value leaves no row selected.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				int index = 0;
				if (SelectedIndices.Count > 0)
					index = SelectedIndices[0];
				return index;
			}
			set
			{
				foreach (int index in SelectedIndices)
					Items[index].Selected = false;

				if (value >= 0 && value < Items.Count)
				{
					Items[value].Selected = true;
					EnsureVisible(value);
				}
			}
		}

		/// <summary>
		/// Returns the selected HistoryItem's Text, through its ToString, or null when nothing is
		/// selected.
		/// </summary>
		public string SelectedItem
		{
			get
			{
				if (SelectedIndices.Count < 1)
					return null;
				AppListViewItem item = (AppListViewItem)Items[SelectedIndices[0]];
				return item.Tag.ToString();
			}
		}

		/// <summary>
		/// This hides Size rather than overriding it, so only assignments made through an
		/// AppHistoryPicker reference resize the column. The column is kept 15 pixels narrower than
		/// the control.
		/// </summary>
		public new Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
				_columnContacts.Width = value.Width - 15;
			}
		}

		public void SelectNext()
		{
			if (Items.Count < 1)
				return;

			// The first step after Show selects the top row, whatever was selected before, and
			// later steps stop at the last row. If nothing is selected on a later step, the
			// getter's 0 makes the step select row 1.
			if (_bFirstNav)
			{
				_bFirstNav = false;
				SelectedIndex = 0;
			}
			else if (SelectedIndex < Items.Count - 1)
				SelectedIndex++;
		}

		public void SelectPrevious()
		{
			if (Items.Count < 1)
				return;

			// The first step after Show jumps to the bottom row, and later steps stop at row 0.
			if (_bFirstNav)
			{
				_bFirstNav = false;
				SelectedIndex = Math.Max(0, Items.Count - 1);
			}
			else if (SelectedIndex > 0)
				SelectedIndex--;
		}
		
		/// <summary>
		/// Any failure in reading, decrypting or deserializing deletes the file and leaves an empty
		/// history, so the next load finds no file. A missing file also yields an empty array, so
		/// HistoryArray is not null when the constructor loops over it.
		/// </summary>
		public void LoadHistory()
		{
			if (File.Exists(_HistoryFilePath) == true)
			{
				try
				{
					String encryptedString = "";
					using (StreamReader reader = File.OpenText(_HistoryFilePath))
					{
						encryptedString = reader.ReadToEnd();
						reader.Close();
					}
					String plainText = CryptoManager.DecryptString(encryptedString);
					using (StringReader sReader = new StringReader(plainText))
					{
						XmlTextReader readerXml = new XmlTextReader(sReader);
						_HistoryPersister = (HistoryPersister)SerializeHelper.Deserialize(readerXml, typeof(HistoryPersister));
						readerXml.Close();
					}
				}
				catch (Exception ex)
				{
					File.Delete(_HistoryFilePath);
					_HistoryPersister.HistoryArray = new HistoryItem[0];
					AppGlobal.LogException(ex, "LoadHistory() failed", false);
				}
			}
			else
			{
				_HistoryPersister.HistoryArray = new HistoryItem[0];
			}
		}

		public void SaveHistory()
		{
			AppGlobal.LogDebug("SaveHistory()");

			// Populate rebuilds the array from the tags of the list's items, sorted newest first,
			// so the saved file matches what the list shows.
			_HistoryPersister.Populate(Items);
			String histString = SerializeHelper.Serialize(_HistoryPersister);
			String encryptedString = CryptoManager.EncryptString(histString);
			// The new file is written in full before the old one is replaced, so a failure in
			// encryption or in writing leaves the old file in place.
			using (StreamWriter writer = File.CreateText(_HistoryFilePath + ".new")) 
			{
				writer.Write(encryptedString);
				writer.Flush();
				writer.Close();
			}
			File.Delete(_HistoryFilePath);
			File.Move(_HistoryFilePath + ".new", _HistoryFilePath);
		}
		
		public void UpdateHistory(String srcText)
		{
			AppGlobal.LogDebug("UpdateHistory()");

			if (AppGlobal.IsNullOrEmpty(srcText))
				return;

			ArrayList newAddresses = new ArrayList();
			AppGlobal.LogDebug("UpdateHistory(): parsing email addresses [" + srcText + "]");
			String[] addresses = srcText.Split(AppGlobal.EmailParseTokens);
			foreach (String address in addresses)
			{
				if (AppGlobal.IsNullOrEmpty(address))
					continue;
				// Matching is exact and case-sensitive. A known address only has its time
				// refreshed, which moves it to the top at the next sort.
				bool bFound = false;
				foreach (HistoryItem hi in _HistoryPersister.HistoryArray)
				{

					if (hi.Text == address)
					{
						hi.Time = DateTime.Now;
						bFound = true;
						break;
					}
				}
				// An address named twice in the text is added once.
				foreach (HistoryItem hi in newAddresses)
					if (hi.Text == address)
						bFound = true;
				if (bFound == true)
					continue;
				newAddresses.Add(new HistoryItem(address));
			}

			AppGlobal.LogDebug("UpdateHistory(): updating history list");
			// HistoryItem.CompareTo sorts newest first, so cutting at _HistoryLengthMax drops the
			// oldest entries. For example, 19 saved entries plus 3 new ones give 22, copyCount is
			// 20, and the two oldest are dropped.
			ArrayList historyList = new ArrayList(_HistoryPersister.HistoryArray);
			newAddresses.Sort();
			foreach (HistoryItem hi in newAddresses)
				hi.Time = DateTime.Now;
			historyList.AddRange(newAddresses);
			historyList.Sort();
			int copyCount = Math.Min(_HistoryLengthMax, historyList.Count);
			_HistoryPersister.HistoryArray = new HistoryItem[copyCount];
			historyList.CopyTo(0, _HistoryPersister.HistoryArray, 0, copyCount);

			AppGlobal.LogDebug("UpdateHistory(): updating history list UI");
			// The list is rebuilt from the trimmed array, so any selection is lost.
			Items.Clear();
			AppListViewItem item;
			foreach (HistoryItem hi in _HistoryPersister.HistoryArray)
			{
				item = new AppListViewItem(hi.ToString());
				item.Tag = hi;
				Items.Add(item);
			}
		}

		/// <summary>
		/// This hides Control.Show, so only calls made through an AppHistoryPicker reference reset
		/// the first-step flag and clear the selection.
		/// </summary>
		public new void Show()
		{
			_bFirstNav = true;
			foreach (int index in SelectedIndices)
				Items[index].Selected = false;
			base.Show();
		}

		private static int _HistoryLengthMax = 20;
		private ColumnHeader _columnContacts;
		private static string _HistoryFilePath = AppGlobal.AppBasePath + @"\history";
		/// <summary>
		/// The field is static, so every picker in the process reads and replaces the same history;
		/// LoadHistory swaps in a new instance.
		/// </summary>
		private static HistoryPersister _HistoryPersister = new HistoryPersister();
		private bool _bFirstNav = true;
	}

	/// <summary>
	/// Holds the history array that SaveHistory serializes and LoadHistory deserializes.
	/// </summary>
	public class HistoryPersister
	{
		public HistoryItem[] HistoryArray = null;

		public HistoryPersister()
		{
		}

		/// <summary>
		/// Every item must be an AppListViewItem whose Tag is a HistoryItem, or the casts throw
		/// InvalidCastException.
		/// </summary>
		public void Populate(ListView.ListViewItemCollection itemList)
		{
			int index = 0;
			HistoryArray = new HistoryItem[itemList.Count];
			foreach (AppListViewItem item in itemList)
				HistoryArray[index++] = (HistoryItem)item.Tag;
			System.Array.Sort(HistoryArray);
		}

	}

	/// <summary>
	/// CompareTo compares the other item's time with this one's, so sorts put the newest first.
	/// Compare, used as an IComparer, orders the oldest first.
	/// </summary>
	public class HistoryItem : IComparable, IComparer
	{
		public HistoryItem(String theText)
		{
			Text = theText;
			Time = DateTime.Now;
		}
		/// <summary>
		/// Leaves Text null and Time at DateTime.MinValue.
		/// </summary>
		public HistoryItem()
		{
		}

		public int CompareTo(Object obj)
		{
			return ((HistoryItem)obj).Time.CompareTo(this.Time);
        }

		public int Compare(Object x, Object y)
		{
			return ((HistoryItem)x).Time.CompareTo(((HistoryItem)y).Time);
        }

		public override string ToString()
		{
			return Text;
		}
		public String Text;
		public DateTime Time;
	}
}
