// Stand-in for Silverlight's dependency property system: values per object, defaults and change
// callbacks.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Keeps values per object and returns the metadata default when none is set, calling the
    /// change callback only when the new value is unequal to the old one.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// An object whose dependency property values are kept and reported when they change.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _Values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// Raised after a property value changes; bindings that read this object follow it.
        /// </summary>
        internal event Action<DependencyProperty> Changed;

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Host.Dispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _Values.TryGetValue(dp, out value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            _Values[dp] = value;
            if (Equals(old, value))
                return;
            if (dp.Metadata.Callback != null)
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs(old, value));
            if (Changed != null)
                Changed(dp);
        }
    }

    public class DependencyProperty
    {
        internal string Name;
        internal Type PropertyType;
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // Silverlight accepts null metadata, but here it makes GetValue and SetValue throw,
            // because they read dp.Metadata unchecked.
            return new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata };
        }
    }

    public class PropertyMetadata
    {
        internal object DefaultValue;
        internal PropertyChangedCallback Callback;

        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            Callback = propertyChangedCallback;
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
