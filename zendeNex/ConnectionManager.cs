/*
 * Checks whether the application server answers, with a new HTTP request on every read of
 * ZendeNexServerAvailable, and sorts the outcome into three dispositions. Connected reduces that
 * to a yes or no.
 */
using System;
using System.Net;
using CodeTiming;

namespace zendeNex
{
	/// <summary>
	/// Encapsulates client connectivity and the logic to examine and reconcile
	/// locally queued objects.
	/// </summary>
	public class ConnectionManager
	{
		////------------------------------------------------------------------
		////	Public enums.
		////------------------------------------------------------------------
		public enum ServerDisposition : short
		{
			Available = 10,
			Unavailable = 20,
			NoNetwork = 30
		}

		////------------------------------------------------------------------
		////	Public properties.
		////------------------------------------------------------------------
		public bool Connected {
			get {
				// Only NoNetwork counts as disconnected. An Unavailable server still answered, so
				// it reports true. Each read sends a new request.
				if(this.ZendeNexServerAvailable == 
					ConnectionManager.ServerDisposition.NoNetwork)
					return false;
				return true;
			}
		}

		public ConnectionManager.ServerDisposition ZendeNexServerAvailable {
			get {
				ExecutionTimer t = new ExecutionTimer();
				try {
					// Check reachability.
					HttpWebRequest req = (HttpWebRequest) 
						WebRequest.Create(AppGlobal.ApplicationServerURL); 
					// Any exception here ends in the catch as NoNetwork. That includes a timeout,
					// or an error status that GetResponse raises as a WebException.
					HttpWebResponse resp = (HttpWebResponse) req.GetResponse();		
					if(resp.StatusCode != System.Net.HttpStatusCode.OK) 
					{
						resp.Close();
						return ConnectionManager.ServerDisposition.Unavailable; 
					}
					resp.Close();
				}
				catch(Exception)
				{
					// Catch everything.
					return ConnectionManager.ServerDisposition.NoNetwork;
				}
				finally {
					// Runs on all three return paths, so the elapsed time is logged for failures
					// too.
					AppGlobal.LogDebug("ZendeNexServerAvailable check: " + t.ElapsedSeconds);
				}
				return ConnectionManager.ServerDisposition.Available;
			}
		}
	}
}
