/*
 * Event data naming the changed setting by its property name and carrying its new value boxed as
 * an object.
 */
using System;

namespace Client.Wpf.Services
{
    public class SettingsChangedEventArgs
    {
        public String PropertyName { get;private set; }
        public Object NewValue { get; private set; }

        public SettingsChangedEventArgs(String propertyName,Object newValue)
        {
            PropertyName = propertyName;
            NewValue = newValue;
        }
    }
}
