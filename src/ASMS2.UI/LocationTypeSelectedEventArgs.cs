/*
 * Event data that holds one PropertySetTable; the constructor sets it, and the PropertySet
 * property can read or replace it later.
 */
using Sydevan.Asms2;
using System;

namespace ASMS2.UI
{
    public class LocationTypeSelectedEventArgs : EventArgs
    {
        private PropertySetTable propertySet;

        public LocationTypeSelectedEventArgs(PropertySetTable p)
        {
            PropertySet = p;
        }

        public PropertySetTable PropertySet
        {
            get
            {
                return propertySet;
            }
            set
            {
                propertySet = value;
            }
        }
    }
}
