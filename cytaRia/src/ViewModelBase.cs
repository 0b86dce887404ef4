using System.Collections.Generic;
using System.ComponentModel;

namespace cytaRia
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the field, then for each
        /// dependent property; returns whether it changed.
        /// </summary>
        protected bool SetPropertyValue<T>(T value, ref T field, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null, params string[] dependentPropertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            OnPropertiesChanged(dependentPropertyNames);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.RaiseEvent(PropertyChanged, propertyName);
        }

        protected void OnPropertiesChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        }
    }
}
