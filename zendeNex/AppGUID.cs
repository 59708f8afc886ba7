using System;

namespace zendeNex
{
	public class AppGUID
	{
		private AppGUID()
		{
		}

		/// <summary>
		/// XmlRequestSender takes its multipart boundaries from this wrapper around Guid.NewGuid.
		/// </summary>
		public static Guid NewGuid()
		{
			return Guid.NewGuid();
		}
	}
}
