/*
 * Keeps a process-wide table from group name to a list of controls, and every access takes one
 * shared lock. AddToGroup creates a group's list on first use and skips duplicates, and
 * RemoveFromGroup drops a name once its list is empty. GetControlsInGroup returns a copied array
 * cast to IGroupable, so a stored control that does not implement IGroupable makes ToArray throw
 * InvalidCastException.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using zendeNex.Controls;

namespace zendeNex
{
	/// <summary>
	/// class used to enable/disable grouping of objects
	/// based on group name.  The name is based off
	/// the name of the calling form
	/// </summary>
	internal class GroupingManager
	{
		private static object _ControlGroupsLock = new object();
		private static Hashtable _ControlGroups = new Hashtable();

		public GroupingManager()
		{
		}

		public static void AddToGroup(String groupName, Control theControl)
		{
			AppGlobal.LogDebug("AddToGroup(): '" + groupName +"'");
			ArrayList controls;
			
			lock(_ControlGroupsLock)
			{
				if (!_ControlGroups.ContainsKey(groupName))
					_ControlGroups[groupName] = new ArrayList();

				controls = (ArrayList)_ControlGroups[groupName];

				if (!controls.Contains(theControl)) 
					controls.Add(theControl);
			}
		}

		public static void RemoveFromGroup(String groupName, Control theControl)
		{
			AppGlobal.LogDebug("RemoveFromGroup(): '" + groupName +"'");
			ArrayList controls;

			lock(_ControlGroupsLock)
			{
				if (!_ControlGroups.ContainsKey(groupName))
					return;
				
				controls = (ArrayList)_ControlGroups[groupName];

				if (!controls.Contains(theControl)) 
					return;

				controls.Remove(theControl);

				// Empty groups are not kept, so ContainsKey is false for a group once its last
				// control is removed.
				if (controls.Count <= 0)
					_ControlGroups.Remove(groupName);
			}
		}

		/// <summary>
		/// a copy so that any modifications won't effect the original items
		/// </summary>
		public static IGroupable[] GetControlsInGroup(String groupName)
		{
			AppGlobal.LogDebug("GetControlsInGroup(): '" + groupName +"'");

			// Hashtable rejects a null key, so a null name returns an empty array before the
			// lookup.
			if (groupName == null) return new IGroupable[0];

			ArrayList retVal;

			lock(_ControlGroupsLock)
			{
				if (!_ControlGroups.ContainsKey(groupName))
					return new IGroupable[0];
				
				retVal = new ArrayList((ArrayList)_ControlGroups[groupName]);
				return (IGroupable[])retVal.ToArray(typeof(IGroupable));
			}
		}


		public static void ClearAllGroups()
		{
			AppGlobal.LogDebug("ClearAllGroups()");
			
			lock(_ControlGroupsLock)
			{
				foreach(ArrayList controls in _ControlGroups.Values)
					controls.Clear();

				_ControlGroups.Clear();
			}
		}

		public static void ClearGroup(String groupName)
		{
			AppGlobal.LogDebug("ClearGroup(): '" + groupName +"'");
			
			lock(_ControlGroupsLock)
			{
				// Removing a name that is not present leaves the table unchanged.
				_ControlGroups.Remove(groupName);
			}
		}
	}
}
