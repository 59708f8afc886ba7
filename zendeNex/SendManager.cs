/*
 * Runs the device's network exchanges with the zendeNex server: account sign-up and uploading
 * queued scans. The public entry points start a worker thread and poll a static done flag, calling
 * a refresh callback between sleeps. The worker's result, response code and any exception travel
 * back through static fields. Each exchange is an XML message of type sc sent over HTTP by
 * XmlRequestSender, and ReadResponse parses the multipart reply back into an sc. An upload signs
 * in, runs InitTransfer, then InitFileTransfer, FileTransferChunk and EndFileTransfer for each
 * file, then EndTransfer, and signs out; the phone number sent with requests comes from
 * configuration, the SIM, or a random number kept in the registry.
 */
namespace zendeNex
{
	using System;
	using System.Net.Sockets;
	using System.IO;
	using System.Collections;
	using System.Drawing.Imaging;
	using System.Net;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml;
	using zendeNex.Properties;

	/// <summary>
	/// Summary description for SendManager.
	/// </summary>
	internal class SendManager
	{
		/// <summary>
		/// Outcome of the last SignUp run: reset to None at its start, then AccountAlreadyExists
		/// when signing in with the given credentials already works, or SignUpSucceeded when the
		/// server accepts the new account.
		/// </summary>
		public enum SignUpDispositions: short {
			None = 0,
			AccountAlreadyExists = 1,
			SignUpSucceeded = 2,
		}

		/// <summary>
		/// Read after SignUpViaHTTP returns true to tell an existing account from a new one;
		/// failure paths leave it at None.
		/// </summary>
		public static SignUpDispositions SignUpDisposition = SignUpDispositions.None;

		static Random _RndGen = new Random();
		
		/// <summary>
		/// Set by GetPhoneNumber: false when the SIM gave a number, true when the registry fallback
		/// was used.
		/// </summary>
		static bool _PhoneNumIsRandom = false;
		
		/// <summary>
		/// Shared between the calling thread and the worker started by UploadScansInThread or
		/// SignUpViaHTTP; both entry points use the same fields, so a second operation started
		/// before the first finishes would overwrite them.
		/// </summary>
		static bool _NetThreadDone = false;
		static bool _NetOpResult = false;
		static Exception _NetThreadException = null;
		static string _TheUsername = null;
		static string _ThePassword = null;
		/// <summary>
		/// Last response code seen by UploadScans, handed back through UploadScansInThread's out
		/// parameter.
		/// </summary>
		static string _RespCode; 
		
		/// <summary>
		/// Held by UploadScans for its whole pass over the queue, so only one pass runs at a time.
		/// </summary>
		static object _UploadLock = new object();
		
		XmlSerializer _serializer = new XmlSerializer(typeof(sc));
		AppMessageQueue _uploadQueue = new AppMessageQueue(AppGlobal.UploadQueue);

		/// <summary>
		/// Command id for the next request; each request builder except EndTransfer copies the
		/// current value into cmdId and then increments it.
		/// </summary>
		public static int _CurrentCommandID = 0;
		public static ConnectionManager _ConnectionManagerInstance = new ConnectionManager();

		/// <summary>
		/// P/Invoke into the platform's SMS library; GetPhoneNumber passes it a buffer and treats
		/// any nonzero return as failure.
		/// </summary>
		[DllImport("sms.dll", EntryPoint="SmsGetPhoneNumber", SetLastError=true)]
		static extern IntPtr SmsGetPhoneNumber(IntPtr psmsaAddress);

		static string _DevicePhoneNumber = "";
		/// <summary>
		/// Resolves the number in three steps: a non-empty zendeNexPhoneNumber config value wins
		/// and replaces the cache; otherwise the cached number is used; otherwise GetPhoneNumber is
		/// called. A leading '+' is dropped, so "+12345" is returned as "12345", and an unresolved
		/// number gives "".
		/// </summary>
		public static string _DevicePhoneNumberCommStr
		{
			get
			{
				AppGlobal.LogDebug("_DevicePhoneNumberCommStr");
				if (!AppGlobal.IsNullOrEmpty(ConfigManager.GetValue("zendeNexPhoneNumber")))
					_DevicePhoneNumber = ConfigManager.GetValue("zendeNexPhoneNumber");
				if (AppGlobal.IsNullOrEmpty(_DevicePhoneNumber)) 
				{
					_DevicePhoneNumber = GetPhoneNumber();
					if (AppGlobal.IsNullOrEmpty(_DevicePhoneNumber)) return "";
				}
				// Only one leading '+' is removed; every other character passes through.
				int i = 0;
				if (_DevicePhoneNumber.StartsWith("+"))
					i = 1;
				return _DevicePhoneNumber.Substring(i);
			}
		}

		/// <summary>
		/// Reads _DevicePhoneNumberCommStr only for its side effect: resolving the number may run
		/// GetPhoneNumber, which sets _PhoneNumIsRandom. When the number comes from configuration
		/// or the cache, GetPhoneNumber is not run and the flag keeps its previous value.
		/// </summary>
		public static bool PhoneNumIsRandom
		{
			get
			{
				string s = _DevicePhoneNumberCommStr;
				return _PhoneNumIsRandom;
			}
		}

		/// <summary>
		/// Asks the SIM for the number and, on any failure, falls back to a 16-digit random number
		/// kept in the registry, so later fallback calls return the same value.
		/// </summary>
		static unsafe string GetPhoneNumber()
		{
			AppGlobal.LogDebug("GetPhoneNumber()");

			try
			{
				string number = null;
				// Pinned buffer for SmsGetPhoneNumber to fill; it is read here as a 4-byte integer
				// followed by a null-terminated UTF-16 string.
				byte[] data = new byte[516];
				fixed(byte* b = &data[0])
				{
					IntPtr pAddress = SmsGetPhoneNumber((IntPtr)b);
					if (pAddress!=IntPtr.Zero)
						throw new ApplicationException("Could not get phone number from SIM");
					byte* offset = b;
					int length = Marshal.ReadInt32((IntPtr)offset);
					// Marshal.SizeOf of an int is four bytes, so the string is read starting just
					// past the leading integer.
					offset += Marshal.SizeOf(length);
					number = Marshal.PtrToStringUni((IntPtr)offset);
				}

				if (AppGlobal.IsNullOrEmpty(number))
					throw new ApplicationException("Could not get phone number from SIM");
				else
				{
					_PhoneNumIsRandom = false;
					return number;
				}
			}
			catch (Exception ex)
			{
				AppGlobal.LogException(ex, "GetPhoneNumber()", false);
				// Registry location of the fallback number; ResetPhoneNumber deletes the same key.
				string text = @"\Software\Clapton\Sixteen";
				string field = "BCol";
				bool disposition = true;

				uint hKey = RegistryManager.CreateKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, text, out disposition);
				try
				{
					double randnum;
					string rndNo;
					// A new value is written only when CreateKey reports true through disposition;
					// otherwise the number already stored there is read back unchanged.
					if (disposition)
					{
						randnum = _RndGen.NextDouble(); // Return values from 0.0 to 1.0
						// The custom format gives a dot and 14 digits with no leading zero, and
						// Substring(1) drops the dot: NextDouble 0.123 formats as
						// ".12300000000000", giving "9912300000000000" followed by a null
						// character.
						rndNo = "99" + randnum.ToString(".00000000000000").Substring(1) + "\0";
						RegistryManager.SetValue(hKey, field, rndNo);
					}
					string num = RegistryManager.GetString(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, text, field);
					// Keeps the first 16 characters, "99" and the 14 digits.
					num = num.Substring(0, 16);
					_PhoneNumIsRandom = true;
					return num;
				}
				finally
				{
					// The key handle from CreateKey is closed whether or not the read succeeds.
					RegistryManager.CloseKey(hKey);
				}
			}
		}

		/// <summary>
		/// Deletes the stored fallback number, ignoring any failure, and clears the cache. It then
		/// reads the property so the number is resolved again at once, and if the SIM still fails
		/// the fallback path can store a new random value.
		/// </summary>
		public static void ResetPhoneNumber()
		{
			try
			{
				string reg = @"\Software\Clapton\Sixteen";
				RegistryManager.DeleteKey(RegistryManager.RootKey.HKEY_LOCAL_MACHINE, reg);
			}
			catch (Exception ex)
			{
			}

			_DevicePhoneNumber = "";

			string s = _DevicePhoneNumberCommStr;
		}

		/// <summary>
		/// Checks server availability, then the network, then for a non-empty phone number. The
		/// first failing check shows its own message box, brings the main window forward and
		/// returns false. It is also called on worker threads, from SignUp and UploadScans.
		/// </summary>
		public static bool CheckCommunicationReadiness()
		{
			AppGlobal.LogDebug("CheckCommunicationReadiness()");

			ConnectionManager.ServerDisposition result = _ConnectionManagerInstance.ZendeNexServerAvailable;
			if (result == ConnectionManager.ServerDisposition.Unavailable)
			{
				MessageBox.Show(UIErrorMessages.CommUnavailableServer);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("CheckCommunicationReadiness(): CommUnavailableServer");
				return false;
			}
			else if (result == ConnectionManager.ServerDisposition.NoNetwork)
			{
				MessageBox.Show(UIErrorMessages.CommUnavailableNetwork);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("CheckCommunicationReadiness(): CommUnavailableNetwork");
				return false;
			}
			else if (AppGlobal.IsNullOrEmpty(_DevicePhoneNumberCommStr))
			{
				MessageBox.Show(UIErrorMessages.CommNoPhoneNumber);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogDebug("CheckCommunicationReadiness(): CommNoPhoneNumber");
				return false;
			}

			return true;
		}

		public delegate void RefreshCallback();
		
		/// <summary>
		/// Queues the new scans as one message, then uploads everything in the queue on a worker
		/// thread. On success the caller's scanList is cleared; on failure the message for the last
		/// response code is shown, and messages not yet sent stay queued for the next call.
		/// </summary>
		public void SendViaUpload(ArrayList scanList, string[] emailAddresses, string emailMessage, RefreshCallback refreshCallback)
		{
			AppGlobal.LogDebug("SendViaUpload()");
			
			try 
			{
				// Does nothing only when there is nothing new and nothing left in the queue. If
				// the new list is empty but the queue is not, only the queue is uploaded.
				if (scanList.Count<1 && _uploadQueue.GetMessageCount()<1) return;

				if (scanList.Count>0)
				{
					// The label carries the time the scan was queued; the Scan body holds the
					// images, recipients and message for the later upload.
					AppMessage msg = new AppMessage("Scan [" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "]", 
						new Scan(scanList, emailAddresses, emailMessage));
					_uploadQueue.SendMessage(msg);
					AppGlobal.LogDebug("SendViaUpload(): Message added to queue ('" + msg.MessageLabel + "')");
				}

				string s = "";
				if (UploadScansInThread(out s, refreshCallback))
					scanList.Clear();
				else
					AppGlobal.ShowMessageFromCode(s);
			}
			catch (SocketException ex)
			{
				MessageBox.Show(UIErrorMessages.UploadSocketError);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogException(ex, null, false);
			}
			catch (Exception ex)
			{
				// The generic upload error is shown only when communication looks ready; otherwise
				// CheckCommunicationReadiness has already shown the specific reason.
				if (CheckCommunicationReadiness())
				{
					MessageBox.Show(UIErrorMessages.UploadGeneral);
					Win32WindowManager.ActivateMainWindow();
				}
				AppGlobal.LogException(ex, null, false);
			}
		}

		/// <summary>
		/// Starts UploadThreadStart and blocks the caller, sleeping
		/// AppGlobal.SendingRefreshInterval between checks of _NetThreadDone and running
		/// refreshCallback after each sleep so the caller can keep its display updated. Returns
		/// _NetOpResult together with the last response code.
		/// </summary>
		public bool UploadScansInThread(out string respCode, RefreshCallback refreshCallback)
		{
			AppGlobal.LogDebug("UploadScansInThread()");
			
			_NetThreadDone = false;
			_NetThreadException = null;
			Thread workerThread = new Thread(new ThreadStart(UploadThreadStart));
			workerThread.Priority = ThreadPriority.Normal;
			workerThread.Start();
			while (!_NetThreadDone) 
			{
				System.Threading.Thread.Sleep(AppGlobal.SendingRefreshInterval);
				if (refreshCallback != null) 
					refreshCallback();
			}
			// What failed on the worker is thrown here, to the caller's handlers.
			if (_NetThreadException != null)
				throw _NetThreadException;
			
			respCode = _RespCode;
			return _NetOpResult;
		}

		/// <summary>
		/// Runs the same wait loop as UploadScansInThread, for SignUpThreadStart; the credentials
		/// reach the worker through static fields. The result is _NetOpResult, with the details in
		/// SignUpDisposition.
		/// </summary>
		public bool SignUpViaHTTP(string theUsername, string thePassword, RefreshCallback refreshCallback)
		{
			AppGlobal.LogDebug("SignUpViaHTTP()");
			
			_NetThreadDone = false;
			_TheUsername = theUsername;
			_ThePassword = thePassword;
			Thread workerThread = new Thread(new ThreadStart(SignUpThreadStart));
			workerThread.Priority = ThreadPriority.Normal;
			workerThread.Start();
			while (!_NetThreadDone) 
			{
				System.Threading.Thread.Sleep(AppGlobal.SendingRefreshInterval);
				if (refreshCallback != null) 
					refreshCallback();
			}
			
			return _NetOpResult;
		}

		/// <summary>
		/// Calls SignUp and repeats it after a SocketException: retries becomes 2, 1, 0 and -1 on
		/// the four attempts, and the fourth failure is rethrown.
		/// </summary>
		private void SignUpThreadStart()
		{
			AppGlobal.LogDebug("SignUpThreadStart()");
			try
			{
				int retries = 3;
				bool doRetry = false;
				do
				{
					try
					{
						retries--;
						doRetry = false;
						SignUp();
					}
					catch (SocketException)
					{
						if (retries<0)
							throw;
						else
							doRetry = true;
					}
				}
				while (doRetry);
			}
			finally
			{
				// Set in finally so the polling loop in SignUpViaHTTP ends whatever happens.
				_NetThreadDone = true;
			}
		}

		/// <summary>
		/// Worker body for UploadScansInThread; any exception is stored in _NetThreadException
		/// rather than left to end the thread.
		/// </summary>
		private void UploadThreadStart()
		{
			AppGlobal.LogDebug("UploadThreadStart()");
			try
			{
				// Same retry rule as sign-up: four attempts, then the SocketException is handed to
				// the waiting thread, like any other failure.
				int retries = 3;
				bool doRetry = false;
				do
				{
					try
					{
						retries--;
						doRetry = false;
						UploadScans();
					}
					catch (SocketException)
					{
						if (retries<0)
							throw;
						else
							doRetry = true;
					}
				}
				while (doRetry);
			}
			catch (Exception ex)
			{
				_NetThreadException = ex;
			}
			finally
			{
				_NetThreadDone = true;
			}
		}

		/// <summary>
		/// Limits how many times SignUp may replace a random phone number after the server rejects
		/// it. Nothing in this class resets it, so the limit covers all sign-ups in the process.
		/// </summary>
		private static int _SignUpRetryCount = 4;

		/// <summary>
		/// First tries to sign in, which means the account already exists, and otherwise asks the
		/// server to create it. Sets _NetOpResult and SignUpDisposition, and every failure path
		/// shows a message and ends with _NetOpResult false.
		/// </summary>
		private void SignUp()
		{
			AppGlobal.LogDebug("SignUp()");
			
			try
			{
				SignUpDisposition = SignUpDispositions.None;
				string respCode;
				string authCookies = "";

				if (!CheckCommunicationReadiness()) 
				{
					_NetOpResult = false;
					return;
				}

				// A successful sign-in proves the account exists, so the session is closed at once
				// and the call counts as success.
				authCookies = SignIn(_TheUsername, _ThePassword, _DevicePhoneNumberCommStr, out respCode);
				if (authCookies != null) 
				{
					SignOut(authCookies);
					_NetOpResult = true;
					SignUpDisposition = SignUpDispositions.AccountAlreadyExists;
					return;
				}

				// The carrier name is kept encrypted in BuildConfig and decrypted for each
				// request.
				authCookies = SignUp(_TheUsername, _ThePassword, _DevicePhoneNumberCommStr, 
					CryptoManager.DecryptString(BuildConfig.carrier), out respCode);
				if (!AppGlobal.IsNullOrEmpty(authCookies))
				{
					_NetOpResult = true;
					SignUpDisposition = SignUpDispositions.SignUpSucceeded;
					return;
				}

				try
				{
					// With a random number, "503", or "PhoneNumberInUse" in any letter case, leads
					// to a fresh random number and a recursive retry, up to _SignUpRetryCount
					// times. The inner call sets the result, so this one returns straight away.
					if (respCode=="503" || respCode.ToLower()=="phonenumberinuse")
						if (PhoneNumIsRandom && _SignUpRetryCount>0)
						{
							ResetPhoneNumber();
							_SignUpRetryCount--;
							SignUp();
							return;
						}
				
					// A numeric code is shown by its ZendenexStatusCode name, and a number the
					// enum does not define prints as digits. A non-numeric code such as
					// "PhoneNumberInUse" makes int.Parse throw, and the catch below shows the raw
					// text instead.
					int status = int.Parse(respCode);
					ZendenexStatusCode code = (ZendenexStatusCode)status;
					string s = UIErrorMessages.SignUpBadInfo;
					s = s.Replace("{additional_info}", @" """+code+@"""");
					MessageBox.Show(s);
					Win32WindowManager.ActivateMainWindow();
					AppGlobal.LogDebug("SignUp(): " + s);
				}
				catch (Exception ex2)
				{
					string s = UIErrorMessages.SignUpBadInfo;
					s = s.Replace("{additional_info}", @" """+respCode+@"""");
					MessageBox.Show(s);
					Win32WindowManager.ActivateMainWindow();
					AppGlobal.LogDebug("SignUp(): " + s);
				}
			}
			catch (SocketException ex)
			{
				MessageBox.Show(UIErrorMessages.SignUpSocketError);
				Win32WindowManager.ActivateMainWindow();
				AppGlobal.LogException(ex, null, false);
			}
			catch (Exception ex)
			{
				if (CheckCommunicationReadiness())
				{
					MessageBox.Show(UIErrorMessages.SignUpGeneral);
					Win32WindowManager.ActivateMainWindow();
				}
				AppGlobal.LogException(ex, null, false);
			}
			// Reached only after a failure message has been shown; each success path returns
			// earlier.
			_NetOpResult = false;
		}

		/// <summary>
		/// Sends every queued scan one at a time, each in its own signed-in session. A message
		/// leaves the queue only after its upload succeeds or its images turn out to be missing, so
		/// a failure part way keeps the rest for the next attempt. A non-200 code ends the pass
		/// with _NetOpResult false and _RespCode holding that code; other exceptions escape to
		/// UploadThreadStart.
		/// </summary>
		private void UploadScans()
		{
			AppGlobal.LogDebug("UploadScans()");
			
			_RespCode = "";
			if (!CheckCommunicationReadiness())
			{
				_NetOpResult = true;
				return;
			}

			Scan scan;
			string username;
			string password;
			string authCookies;

			lock(_UploadLock)
			{
				try
				{
					foreach (AppMessage msg in _uploadQueue.GetMessages())
					{
						scan = msg.MessageBody;

						// The credentials are read from configuration again for each message.
						username = ConfigManager.GetValue("zendeNexUsername");
						password = ConfigManager.GetValue("zendeNexPassword");
						authCookies = SignIn(username, password, _DevicePhoneNumberCommStr, out _RespCode);
						if (_RespCode != "200")
							throw new ApplicationException("HTTP Response Code Exception");

						if (!AppGlobal.IsNullOrEmpty(authCookies))
						{
							try
							{
								_RespCode = UploadFiles(new ArrayList(scan.ImageList), authCookies, 
									scan.RecipientArray, scan.EmailMessage).ToString();
								if (_RespCode != "200" )
									throw new ApplicationException("HTTP Response Code Exception");
							}
							catch (FileNotFoundException fnfEx)
							{
								// Missing image files make the message impossible to send, so it
								// is dropped from the queue and its resources freed before the
								// loop moves on to the next message.
								SignOut(authCookies);
								_uploadQueue.DeleteMessage(msg.MessageID);
								AppGlobal.CleanScanResources(scan);
								MessageBox.Show(UIErrorMessages.MissingImagesError);
								Win32WindowManager.ActivateMainWindow();
								AppGlobal.LogDebug("UploadScans(): MissingImagesError");
								continue;
							}
						}

						if (!AppGlobal.IsNullOrEmpty(authCookies))
						{
							SignOut(authCookies);
							_uploadQueue.DeleteMessage(msg.MessageID);
							AppGlobal.CleanScanResources(scan);
						}
						else
						{
							// Sign-in returned 200 but no Set-Cookie header, so nothing was sent;
							// the pass stops with the message still queued.
							_NetOpResult = false;
							return;
						}
					}
					_NetOpResult = true;
					return;
				}
				catch(ApplicationException e)
				{
					// Only the marker exception thrown above for a non-200 code is absorbed here;
					// any other ApplicationException goes on to the worker's catch.
					if (!e.Message.Equals("HTTP Response Code Exception"))
						throw;
				}
	
				_NetOpResult = false;
			}
		}

		/// <summary>
		/// Builds and sends a signUpType request to the application server. "200" and "Ok" both
		/// count as success and return the Set-Cookie header; any other code returns null, with the
		/// code in respCode.
		/// </summary>
		private string SignUp(string theUsername, string thePassword, string thePhoneNumber, string theCarrier, out string respCode)
		{
			AppGlobal.LogDebug("SignUp()");
			
			signUpType req = new signUpType();
			req.appToken = AppGlobal.AppToken;
			req.carrier = theCarrier;
			req.username = theUsername;
			req.password = thePassword;
			req.phoneNumber = thePhoneNumber;
			req.cmdId = _CurrentCommandID.ToString();
			_CurrentCommandID++;

			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerURL);

			try
			{
				sc responseXml;
				WebHeaderCollection responseHeaders = ReadResponse(response, out responseXml);
				respCode = responseXml.Response.respCode;
				if (respCode == "200" || respCode == "Ok")
					return responseHeaders["Set-Cookie"];
				return null;
			}
			finally
			{
				// The response is closed even when reading it throws.
				response.Close();
			}
		}

		/// <summary>
		/// Works like the sign-up request but sends no carrier, and only "200" counts as success.
		/// The Set-Cookie value it returns is the session that later requests pass to
		/// XmlRequestSender.
		/// </summary>
		private string SignIn(string theUsername, string thePassword, string thePhoneNumber, out string respCode)
		{
			AppGlobal.LogDebug("SignIn()");
			
			signInType req = new signInType();
			req.appToken = AppGlobal.AppToken;
			req.password = thePassword;
			req.phoneNumber = thePhoneNumber;
			req.username = theUsername;
			req.cmdId = _CurrentCommandID.ToString();
			_CurrentCommandID++;

			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerURL);

			try
			{
				sc responseXml;
				WebHeaderCollection responseHeaders = ReadResponse(response, out responseXml);
				respCode = responseXml.Response.respCode;
				if (respCode == "200")
					return responseHeaders["Set-Cookie"];
				return null;
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Ends the session named by the cookies; the reply is read and its code ignored.
		/// </summary>
		private void SignOut(string theCookies)
		{
			AppGlobal.LogDebug("SignOut()");
			
			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			signOutType req = new signOutType();
			req.cmdId = _CurrentCommandID.ToString();
			_CurrentCommandID++;
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerSubscribersURL, 
				theCookies);

			try
			{
				sc responseXml;
				ReadResponse(response, out responseXml);
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Runs InitTransfer, one UploadFile per image and EndTransfer in that order, and returns
		/// the first code other than 200. For example, a 500 on the second image returns 500 and
		/// EndTransfer is never sent; when every step passes it returns 200.
		/// </summary>
		private int UploadFiles(ArrayList scanList, string theCookies, string[] recipientArray, string emailMessage)
		{
			AppGlobal.LogDebug("UploadFiles()");
			
			int respCode = 0;

			respCode = InitTransfer(scanList.Count, theCookies, recipientArray, emailMessage);
			if(respCode != 200) return respCode;

			foreach(ScanImage image in scanList)
			{
				respCode = UploadFile(image.ImagePath, image.ScanType, theCookies);
				if(respCode != 200) return respCode;
			}

			respCode = EndTransfer(theCookies);
			if(respCode != 200) return respCode;

			return respCode;
		}

		/// <summary>
		/// Hashes the file with SHA-1 before sending and asks the server for an offset. When the
		/// reported offset is below the file length, the whole file is sent as one chunk from
		/// offset 0, and the hash is sent last. With a 5000-byte file and offset 5000, no chunk is
		/// sent and EndFileTransfer follows directly.
		/// </summary>
		private int UploadFile(string theFilename, CaptureTypes scanType, string theCookies)
		{
			AppGlobal.LogDebug("UploadFile()");
			
			int respCode = 0;

			FileInfo fileInfo = new FileInfo(theFilename);
			byte[] hash = SHA1Manager.SHA1ComputeHash(theFilename, (int)fileInfo.Length);

			int offset = 0;
			respCode = InitFileTransfer(theFilename, scanType, theCookies, out offset);
			if(respCode != 200) return respCode;

			if(offset < (int)fileInfo.Length)
			{
				respCode = FileTransferChunk(theFilename, 0, (int)fileInfo.Length, theCookies);
				if(respCode != 200) return respCode;
			}

			respCode = EndFileTransfer(theCookies, hash);
			if(respCode != 200) return respCode;

			return respCode;
		}

		/// <summary>
		/// Announces how many files follow, who should receive them and the message text.
		/// </summary>
		private int InitTransfer(int numFiles, string theCookies, string[] recipientArray, string emailMessage)
		{
			AppGlobal.LogDebug("InitTransfer()");
			
			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			initTransferType req = new initTransferType();
			req.cmdId = _CurrentCommandID.ToString();
			_CurrentCommandID++;
			req.numFiles = numFiles.ToString();
			
			destinationType dest = new destinationType();
			// ItemsElementName and email are parallel arrays of the same length, with each entry
			// tagged as an email choice; an empty recipient array gives two empty arrays.
			dest.ItemsElementName = new ItemsChoiceType[recipientArray.Length];
			dest.email = new string[recipientArray.Length];
			for (int j = 0; j<recipientArray.Length; j++)
			{
				dest.ItemsElementName[j] = ItemsChoiceType.email;
				dest.email[j] = recipientArray[j];
			}
			
			req.destination = dest;
			req.message = emailMessage;
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerSubscribersURL, 
				theCookies);

			try
			{
				sc responseXml;
				ReadResponse(response, out responseXml);

				return Convert.ToInt32(responseXml.Response.respCode);
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Sends the file name without its directory, the file length and the processing type, and
		/// returns the server's code along with the offset it reports.
		/// </summary>
		private int InitFileTransfer(string theFilename, CaptureTypes scanType, string theCookies, out int theOffset)
		{
			AppGlobal.LogDebug("InitFileTransfer()");
			
			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			initFileTransferType req = new initFileTransferType();
			req.cmdId = _CurrentCommandID.ToString();
			_CurrentCommandID++;

			req.fileId = Path.GetFileName(theFilename);
			FileInfo fileInfo = new FileInfo(theFilename);
			req.fileLength = fileInfo.Length.ToString();
			// ToString("D") sends the enum's numeric value; Whiteboard is the default, and
			// Document replaces it only for document captures.
			req.processType = ProcessingType.Whiteboard.ToString("D");
            if (scanType == CaptureTypes.Document)
                req.processType = ProcessingType.Document.ToString("D");
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerSubscribersURL, 
				theCookies);

			try
			{
				sc responseXml;
				ReadResponse(response, out responseXml);

				// An absent or unparsable offset leaves 0, so the whole file is sent.
				theOffset = 0;

				// The reply must be an initFileTransferResponseType; any other type makes this
				// cast throw.
				string s = ((initFileTransferResponseType)responseXml.Response).offset;
				if (!AppGlobal.IsNullOrEmpty(s))
				{
					try
					{
						theOffset = int.Parse(s);
					}
					catch (Exception ex)
					{
						theOffset = 0;
					}
				}

				return Convert.ToInt32(responseXml.Response.respCode);
			}
			finally
			{
				response.Close();
			}
		}

		private int FileTransferChunk(string theFilename, int theOffset, int theChunkLength, string theCookies)
		{
			AppGlobal.LogDebug("FileTransferChunk()");
			
			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			fileTransferChunkType req = new fileTransferChunkType();
			req.cmdId = _CurrentCommandID.ToString();
			_CurrentCommandID++;

			// Describes the chunk by name, length, offset and the file's full path.
			req.chunkName = "file1";
			req.chunkLength = theChunkLength;
			req.filename = theFilename;
			req.offset = theOffset.ToString();
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerSubscribersURL, 
				theCookies);

			try
			{
				sc responseXml;
				ReadResponse(response, out responseXml);

				return Convert.ToInt32(responseXml.Response.respCode);
			}
			finally
			{
				response.Close();
			}
		}

		private int EndFileTransfer(string theCookies, byte[] theHash)
		{
			AppGlobal.LogDebug("EndFileTransfer()");
			
			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			endFileTransferType req = new endFileTransferType();
			req.cmdId = _CurrentCommandID.ToString();
			_CurrentCommandID++;

			hashType hash = new hashType();
			// The digest is labelled "sha1" to name the function that produced it.
			hash.hashFunc = "sha1";
			hash.Value = theHash;
			req.fileHash = hash;
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerSubscribersURL, 
				theCookies);

			try
			{
				sc responseXml;
				ReadResponse(response, out responseXml);

				return Convert.ToInt32(responseXml.Response.respCode);
			}
			finally
			{
				response.Close();
			}
		}

		private int EndTransfer(string theCookies)
		{
			AppGlobal.LogDebug("EndTransfer()");
			
			sc msg = new sc();
            msg.version = BuildConfig.CommProtocolVersion;
			endTransferType req = new endTransferType();
			// Unlike the other requests, this one sends a fixed cmdId of "1" and does not draw
			// from _CurrentCommandID.
			req.cmdId = "1";
			req.terminationCode = "200";
			msg.Request = req;

			XmlRequestSender webClient = new XmlRequestSender();
			HttpWebResponse response = webClient.SendHttpMessage(msg, AppGlobal.ApplicationServerSubscribersURL, 
				theCookies);

			try
			{
				sc responseXml;
				ReadResponse(response, out responseXml);

				return Convert.ToInt32(responseXml.Response.respCode);
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Parses a multipart reply. The outer headers give the boundary, the first part is
		/// skipped, and the second part's body is the XML that becomes theXmlResponse; for a
		/// file-chunk reply the third part is read and discarded. The HTTP headers are returned so
		/// callers can read Set-Cookie.
		/// </summary>
		private WebHeaderCollection ReadResponse(HttpWebResponse theWebResponse, out sc theXmlResponse)
		{
			AppGlobal.LogDebug("ReadResponse()");

			CodeTiming.ExecutionTimer timer = new CodeTiming.ExecutionTimer();

			// Set defaults
			theXmlResponse = null;

			// Prepare to iterate
			string boundary = null;
			string line = null;

			// Receive HTTP Response
			WebHeaderCollection headers = theWebResponse.Headers;
			// Throws when the Content-Length header is missing or not a number.
			int contentLength = int.Parse(headers.Get("Content-Length"));

			Stream inStream = theWebResponse.GetResponseStream();
			try
			{
				// Read First Line of Multipart Response
				line = ReadHeaders(inStream);
				if (line != null) 
				{
					// Extract boundary from header
					int indexBoundary = line.IndexOf("boundary");
					// Needs the "\r\n" that ReadHeaders appends after each line. The 9 skips
					// "boundary=", so a line ending in "boundary=XYZ" gives "XYZ"; with no
					// "boundary" in the headers, this IndexOf throws.
					int indexCRLF = line.IndexOf("\r\n", indexBoundary);
					boundary = line.Substring(indexBoundary+9, indexCRLF-indexBoundary-9);
				}

				// Read to Boundary
				ReadToBoundary(inStream, boundary);
		
				// Get Headers for Second Part of Multipart Response
				line = ReadHeaders(inStream);

				// Read Second Part of Multipart Response
				string response = ReadToBoundary(inStream, boundary);

				// Create Character Stream
				using (StringReader stringReader = new StringReader(response)) 
				{
					// Create the Xml Containers
					XmlTextReader reader = new XmlTextReader(stringReader);
					// With no resolver, the reader does not fetch external entities or DTDs named
					// in the reply.
					reader.XmlResolver = null;

					// Create Response from Xml
					theXmlResponse = (sc)SerializeHelper.Deserialize(reader, typeof(sc));

					// Close the Xml Stream
					reader.Close();
				}

				// Skip the file part if this is a file transfer chunk
				if(theXmlResponse.Request != null && theXmlResponse.Request is fileTransferChunkType)
				{
					// Get Headers for Third Part of Multipart Response
					line = ReadHeaders(inStream);

					// Get Content Length
					int contentIndex = line.IndexOf("Content-Length");
					int contentCRLF = line.IndexOf("\r\n", contentIndex);
					// 15 is the length of "Content-Length:", so "Content-Length: 2048" yields "
					// 2048", which Convert.ToInt32 accepts with its leading space.
					int responseLength = System.Convert.ToInt32(line.Substring(contentIndex+15, contentCRLF-contentIndex-15));

					int bytesRead = 0;
					byte[] buffer = new byte[1024];
					// Drains the file part so the stream is read to the end; the data itself is
					// discarded. A connection that ends early ends the drain.
					for(int totalBytes = 0; totalBytes < responseLength; totalBytes += bytesRead)
						if((bytesRead = inStream.Read(buffer, 0, buffer.Length)) == 0) break;
				}
			}
			finally
			{
				if(inStream != null) inStream.Close();
			}

			AppGlobal.LogDebug("ReadResponse: " + timer.ElapsedSeconds);
			
			return headers;
		}

		/// <summary>
		/// Collects lines until a blank line or the end of the stream, putting AppGlobal.NewLine
		/// after each one; returns null when the first line is already blank or missing.
		/// </summary>
		private string ReadHeaders(Stream theStream)
		{
			AppGlobal.LogDebug("ReadHeaders()");
			
			string line = null;
			string allHeaders = null;

			do 
			{
				line = ReadLine(theStream);
				if(!AppGlobal.IsNullOrEmpty(line)) allHeaders += line + AppGlobal.NewLine;
			}
			while(!AppGlobal.IsNullOrEmpty(line));

			return allHeaders;
		}

		/// <summary>
		/// Reads one line a byte at a time and returns it without its CRLF, decoding and appending
		/// each full 1024-byte buffer before reading on. At the end of the stream any pending bytes
		/// are returned, or null when there are none; a blank CRLF line returns "". A lone LF stays
		/// in the line.
		/// </summary>
		private string ReadLine(Stream theStream)
		{
			AppGlobal.LogDebug("ReadLine()");
			
			string line = null;
			byte[] buff = new byte[1024];
			int buffPos = 0;

			while(true)
			{
				int nextChar = theStream.ReadByte();

				if(nextChar == -1)
				{
					if(buffPos != 0) line += System.Text.Encoding.UTF8.GetString(buff, 0, buffPos);
					break;
				}

				if(nextChar == System.Text.Encoding.UTF8.GetBytes("\n")[0] && buffPos > 0 
					&& buff[buffPos-1] == System.Text.Encoding.UTF8.GetBytes("\r")[0])
				{
					buff[buffPos] = (byte)nextChar;
					// buffPos-1 leaves out the CR, so "ab\r\n" becomes "ab".
					line += System.Text.Encoding.UTF8.GetString(buff, 0, (buffPos-1));
					break;
				}

				buff[buffPos] = (byte)nextChar;
				buffPos++;

				if(buffPos == buff.Length)
				{
					line += System.Text.Encoding.UTF8.GetString(buff, 0, buff.Length);
					buffPos = 0;
				}
			}

			return line;
		}

		/// <summary>
		/// Appends lines until one contains "--" plus the boundary and returns the text gathered
		/// before it, each line followed by AppGlobal.NewLine. Returns null when the boundary is
		/// the first line. A blank line, like the end of the stream, throws before any boundary is
		/// found.
		/// </summary>
		private string ReadToBoundary(Stream theStream, string theBoundary)
		{
			AppGlobal.LogDebug("ReadToBoundary()");

			string line;
			string response = null;
			string searchTerm = "--" + theBoundary;

			while(true)
			{
				line = ReadLine(theStream);

				if(AppGlobal.IsNullOrEmpty(line)) // Reached the end of the stream!
				{
					break;
				}
				else if(line.IndexOf(searchTerm) > -1)
				{
					return response;
				}
				else
				{
					response += line + AppGlobal.NewLine;
				}
			}

			throw new ApplicationException("Boundary not encountered.");
		}

		/// <summary>
		/// Serializes a message into a string with the instance's sc serializer.
		/// </summary>
		private string GetXml(sc theMessage)
		{
			using(StringWriter stringWriter = new StringWriter())
			{
				_serializer.Serialize(stringWriter, theMessage);
				return stringWriter.ToString();
			}
		}
	}
}
