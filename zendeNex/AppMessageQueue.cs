using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace zendeNex
{
	/// <summary>
	/// Internal class implementing application messages that get "queued" when written 
	/// to disk.
	/// </summary>
	public class AppMessage : IComparable, IComparer
	{
		////------------------------------------------------------------------
		////	Public properties.
		////------------------------------------------------------------------
		public string	MessageID;
		public string	MessageLabel;
		public Scan	MessageBody;
		public DateTime	MessageTimeStamp;	

		////------------------------------------------------------------------
		////	Methods to implement IComparable and IComparer.
		////------------------------------------------------------------------
		public int Compare(object x, object y)
		{
			// Orders by MessageTimeStamp alone. Either argument that is not an AppMessage makes
			// the cast throw InvalidCastException.
			return ((AppMessage) x).MessageTimeStamp.CompareTo(
				((AppMessage) y).MessageTimeStamp);
		}

		/// <summary>
		/// ArrayList.Sort() uses this, so the queue runs oldest time stamp first. Messages with
		/// equal stamps have no fixed order among themselves.
		/// </summary>
		public int CompareTo(object obj)
		{
			return this.MessageTimeStamp.CompareTo(
				((AppMessage) obj).MessageTimeStamp);
		}

		////------------------------------------------------------------------
		////	Public constructors.
		////------------------------------------------------------------------
		public AppMessage()
		{
		}

		public AppMessage(string msgID, string msgLabel, Scan msgBody)
		{
			this.MessageID = msgID;
			this.MessageLabel = msgLabel;
			this.MessageBody = msgBody;
		}

		/// <summary>
		/// Leaves MessageID and MessageTimeStamp unset; SendMessage assigns both before the message
		/// is written.
		/// </summary>
		public AppMessage(string msgLabel, Scan msgBody)
		{
			this.MessageLabel = msgLabel;
			this.MessageBody = msgBody;
		}
	}

	/// <summary>
	/// Internal class to manage the local application message queue.
	/// </summary>
	public class AppMessageQueue
	{
		////------------------------------------------------------------------
		////	Private fields.
		////------------------------------------------------------------------
		private static string _QueueBasePath = AppGlobal.AppBasePath + "\\queue\\";
		private static object _QueueLock = new object();

		private string _queuePath;
		private ArrayList _queue = null;

		////------------------------------------------------------------------
		////	Public constructor.
		////------------------------------------------------------------------
		public AppMessageQueue(string queuePath)
		{
			AppGlobal.LogDebug("AppMessageQueue(" + queuePath + ")");
			// Example: queuePath ".\\outbox\\" becomes _QueueBasePath + "outbox\\".
			_queuePath = _QueueBasePath + 
				this.StandardizePath(queuePath) + "\\";

			if(! this.ValidateQueue(_queuePath))
				throw new ApplicationException("Unable to create queue '" + queuePath + "'");

			this.LoadQueue();
		}

		////------------------------------------------------------------------
		////	Public methods.
		////------------------------------------------------------------------
		public void ForceQueueRefresh()
		{
			AppGlobal.LogDebug("ForceQueueRefresh()");
			// LoadQueue appends to an existing list, so the old entries must be dropped first or
			// every file would appear twice. The lock keeps a send or delete out meanwhile.
			Monitor.Enter(_QueueLock);

			try {
				if(_queue != null)
					_queue.Clear();
				_queue = null;
				LoadQueue();
			}
			finally {
				Monitor.Exit(_QueueLock);
			}
		}

		public int GetMessageCount()
		{
			AppGlobal.LogDebug("GetMessageCount()");
			if(_queue == null)
				this.LoadQueue();

			return _queue.Count;
		}

		public ArrayList GetMessages()
		{
			AppGlobal.LogDebug("GetMessages()");
			if(_queue == null)
				this.LoadQueue();

			// Shallow copy: callers can iterate while SendMessage or DeleteMessage change the
			// list, but the AppMessage objects are shared.
			return (ArrayList) _queue.Clone();
		}

		public void SendMessage(AppMessage theMessage)
		{
			AppGlobal.LogDebug("SendMessage()");
			Monitor.Enter(_QueueLock);

			try {
				// Add a GUID to the message and apply the sent time as time stamp.
				theMessage.MessageID = AppGUID.NewGuid().ToString("N");
				// The send time becomes the sort key, so a message always sorts after the ones
				// already queued by this process.
				theMessage.MessageTimeStamp = DateTime.Now;

				// Attempt serialization.
				string serMessage = SerializeHelper.Serialize(theMessage);

				// Encrypt the serialized XML.
				string encSerMessage = CryptoManager.EncryptString(serMessage);

				// Save the encrypted, serialized message to disk as an XML file.
				string filePath = _queuePath + theMessage.MessageID;

				// The file name is exactly the message ID with no extension. DeleteMessage and
				// GetMessage(string) rebuild the path from the ID alone.
				using(StreamWriter sw = File.CreateText(filePath)) {
					sw.Write(encSerMessage);
					sw.Flush();
					sw.Close();
				}

				// Add the message to the local message queue.
				_queue.Add(theMessage);
				// Re-sort so the in-memory list keeps the same oldest-first order that LoadQueue
				// produces.
				_queue.Sort();
			}
			finally {
				Monitor.Exit(_QueueLock);
			}
		}

		public void DeleteMessage(string messageID)
		{
			AppGlobal.LogDebug("DeleteMessage()");
			Monitor.Enter(_QueueLock);

			try {
				// Delete the message file.
				FileInfo fi = new FileInfo(_queuePath + messageID);

				// Verify the message data matches and delete from disk.
				AppMessage am = this.GetMessage(fi);
				// The ID inside the file must match the requested ID, otherwise nothing is
				// deleted. A missing file already throws from OpenText before this check.
				if(am.MessageID != messageID)
					throw new ArgumentException("Message " + messageID + " not found");
				fi.Delete();

				// Update in-memory structure
				foreach(AppMessage a in _queue)
				{
					if(a.MessageID == messageID)
					{
						// The break is required: removing from an ArrayList invalidates the
						// foreach enumerator, and the next MoveNext would throw
						// InvalidOperationException.
						_queue.Remove(a);
						break;		// break out of the foreach
					}
				}
			}
			finally{
				Monitor.Exit(_QueueLock);
			}
		}

		////------------------------------------------------------------------
		////	Private methods.
		////------------------------------------------------------------------
		private string StandardizePath(string srcPath)
		{
			AppGlobal.LogDebug("StandardizePath(" + srcPath + ")");
			string retPath = srcPath;
			// Only the ends are trimmed. Example: "..\\scans\\" becomes "scans", while inner
			// backslashes stay as given.
			retPath = retPath.TrimStart(new char[]{'.', '\\'});
			retPath = retPath.TrimEnd(new char[]{'.', '\\'});
			return retPath;
		}

		private bool ValidateQueue(string queuePath)
		{
			AppGlobal.LogDebug("ValidateQueue(" + queuePath + ")");
			try {
				Monitor.Enter(_QueueLock);

				try {
					// CreateDirectory does nothing if the folder exists. Any failure, including
					// from the lock, makes ValidateQueue return false.
					Directory.CreateDirectory(queuePath);
				}
				finally {
					Monitor.Exit(_QueueLock);
				}

				return true;
			}
			catch(Exception) {
				return false;
			}
		}

		private void LoadQueue()
		{
			AppGlobal.LogDebug("LoadQueue");
			Monitor.Enter(_QueueLock);

			try {
				if(_queue == null)
					_queue = new ArrayList();

				// Every file in the folder is read as a message. Any file that cannot be read,
				// decrypted or deserialized is rethrown, which aborts the load and fails the
				// constructor.
				foreach(string msgFile in Directory.GetFiles(_queuePath))
				{
					try {
						FileInfo fi = new FileInfo(msgFile);
						_queue.Add(this.GetMessage(fi));
					}
					catch(Exception) {
						throw;
					}
				}

				_queue.Sort();
			}
			finally {
				Monitor.Exit(_QueueLock);
			}
		}

		private AppMessage GetMessage(string msgID)
		{
			AppGlobal.LogDebug("GetMessage(1)");
			string fileName = _queuePath + msgID;
			FileInfo fi = new FileInfo(fileName);

			return this.GetMessage(fi);
		}

		private AppMessage GetMessage(FileInfo msgFile)
		{
			AppGlobal.LogDebug("GetMessage(2)");

			// Read the encrypted, serialized data from the file.
			string encSerMsg = "";
			using(StreamReader sr = msgFile.OpenText()) {
				encSerMsg = sr.ReadToEnd();
				sr.Close();
			}

			// Decrypt the encrypted data.
			string serMsg = CryptoManager.DecryptString(encSerMsg);

			// Deserialize.
			using(StringReader textStr = new StringReader(serMsg)) {
				XmlTextReader xmlText = new XmlTextReader(textStr);
				// With no resolver, external entities and DTDs in the decrypted XML are not
				// fetched.
				xmlText.XmlResolver = null;
				AppMessage theMessage = 
					(AppMessage) SerializeHelper.Deserialize(xmlText, typeof(AppMessage));
				xmlText.Close();

				// Return.
				return theMessage;
			}
		}
	}
}
