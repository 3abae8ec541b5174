using System.ComponentModel;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// Base of the items that views bind to: derived properties are computed once into CachedPropertyBag,
    /// and invalidating one drops its cached value and tells the views.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        private readonly List<string> queuedInvalidations = new List<string>();

        public event PropertyChangedEventHandler? PropertyChanged;

        [XmlIgnore]
        public Dictionary<string, object> CachedPropertyBag { get; } = new Dictionary<string, object>();

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void InvalidateProperty(string propertyName)
        {
            CachedPropertyBag.Remove(propertyName);
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Held back until CommitInvalidateProperty, so the views read the values only once all the
        /// new data is in place.
        /// </summary>
        public void QueueInvalidateProperty(string propertyName)
        {
            queuedInvalidations.Add(propertyName);
        }

        public void CommitInvalidateProperty()
        {
            var propertyNames = queuedInvalidations.Distinct().ToArray();
            queuedInvalidations.Clear();
            foreach (var propertyName in propertyNames)
            {
                InvalidateProperty(propertyName);
            }
        }
    }
}
