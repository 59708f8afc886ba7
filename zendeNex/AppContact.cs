/*
 * Parses a semicolon-separated contact record into three read-only fields and renders it as text
 * according to a settable communication type. Contacts order by name: CompareTo passes itself to
 * Compare, so an instance can both sort itself and serve as the comparer for a collection sort.
 */
using System;
using System.Collections;

namespace zendeNex
{
	/// <summary>
	/// Summary description for AppContact.
	/// </summary>
	public class AppContact : IComparer, IComparable
	{
		#region Data members
		private string _contactName		= "";
		private string _contactEmail	= "";
		private string _contactFax		= "";

		private zendeNex.CommunicationTypes _displayType = CommunicationTypes.Email;
		#endregion

		#region Public members

		public string ContactName
		{
			get{return _contactName;}
		}
		public string ContactEmail
		{
			get{return _contactEmail;}
		}
		public string ContactFax
		{
			get{return _contactFax;}
		}

		public zendeNex.CommunicationTypes DisplayType
		{
			get{return _displayType;}
			set{_displayType = value;}
		}
		#endregion

		/// <summary>
		/// Constructor for AppContact
		/// </summary>
		/// <param name="contactString">Contact string of form "Name;Email;Fax"</param>
		public AppContact(string contactString)
		{
			string[] tokens = contactString.Split(';');
			_contactName	= tokens[0];
			_contactEmail	= tokens[1];
			_contactFax		= tokens[2];
		}

		#region Public members
		public override string ToString()
		{
			switch(_displayType)
			{
				case CommunicationTypes.Email: return _contactName + " <" + _contactEmail + ">";
				case CommunicationTypes.Fax: return _contactName + " : " + _contactFax;
				default: return _contactName;
			}
		}

		#region Implementation of IComparer
		public int Compare(object x, object y)
		{
			// Both arguments are cast, so anything that is not an AppContact throws
			// InvalidCastException. The order is String.CompareTo on the names, which is
			// culture-sensitive.
			return ((AppContact)x)._contactName.CompareTo(((AppContact)y)._contactName);
		}
		#endregion

		#region Implementation of IComparable
		public int CompareTo(object obj)
		{
			return this.Compare(this, obj);
		}
		#endregion


		#endregion

	}
}
