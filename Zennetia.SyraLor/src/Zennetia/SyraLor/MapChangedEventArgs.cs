/*
 * Property-change event data that also carries the values before and after the change, typed as
 * object. The constructor that takes only a name leaves OldValue and NewValue null.
 */
using System.ComponentModel;

namespace Zennetia.SyraLor
{
    public class MapChangedEventArgs : PropertyChangedEventArgs
    {
        public MapChangedEventArgs(string propertyName) : base(propertyName) { }
        public MapChangedEventArgs(string propertyName, object OldValue, object NewValue) : base(propertyName)
        {
            this._oldValue = OldValue;
            this._newValue = NewValue;
        }

        public object OldValue { get { return this._oldValue; } }
        public object NewValue { get { return this._newValue; } }

        private object _oldValue;
        private object _newValue;
    }
}
