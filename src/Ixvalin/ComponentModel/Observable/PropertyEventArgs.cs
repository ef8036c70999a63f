/*
 * Event data carrying the name of the property that is changing or has changed. Subscribers
 * compare this name with their own, case-sensitively.
 */
using System;

namespace Ixvalin.ComponentModel.Observable
{
    public class PropertyEventArgs : EventArgs
    {
        public PropertyEventArgs(String name)
        {
            PropertyName = name;
        }

        public String PropertyName { get; private set; }

        public override String ToString()
        {
            return String.Format("PropertyName: {0}", PropertyName);
        }
    }
}
