/*
 * Stands in for a groupable combo box by putting IGroupable on a plain Control, but its
 * constructor throws NotSupportedException on every call. As a result no instance can be built and
 * none of the members below can run on an object. Every member body throws as well.
 */
using System;
using System.Windows.Forms;


namespace zendeNex.Controls {
	/// <summary>
	/// Groupable combo box; not available on this framework version.
	/// </summary>
	public class AppComboBox : System.Windows.Forms.Control, IGroupable {
		public AppComboBox() {
			throw new NotSupportedException("The AppComboBox is not implemented for CF1");
		}

		#region IGroupable Members

		/// <summary>
		/// Throws the same NotSupportedException text as the constructor, while the IGroupable
		/// members below throw a plain Exception.
		/// </summary>
		public bool HandleKeyPress(KeyEventArgs e) {
			throw new NotSupportedException("The AppComboBox is not implemented for CF1");
		}

		public string Group {
			get {
				throw new Exception("The method or operation is not implemented.");
			}
			set {
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public bool Selected {
			get {
				throw new Exception("The method or operation is not implemented.");
			}
			set {
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public void Select() {
			throw new Exception("The method or operation is not implemented.");
		}

		public bool TabStop {
			get {
				throw new Exception("The method or operation is not implemented.");
			}
			set {
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public int TabIndex {
			get {
				throw new Exception("The method or operation is not implemented.");
			}
			set {
				throw new Exception("The method or operation is not implemented.");
			}
		}

		#endregion
	}
}
