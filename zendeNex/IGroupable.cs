/*
 * Describes a control that belongs to a named Group, can be Selected, and has Windows Forms style
 * tab members.
 */
using System.Windows.Forms;

namespace zendeNex
{
    interface IGroupable
    {
        string Group {
            get;
            set;
        }

        bool Selected {
            get;
            set;
        }

        void Select();

        bool TabStop {
            get;
            set;
        }

        int TabIndex {
            get;
            set;
        }

    }
}
