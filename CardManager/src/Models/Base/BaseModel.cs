/*
 * Base class for persisted models that raise property-change events, with a GUID primary key and a
 * soft-delete flag. Property setters go through SetProperty, which stores the value and raises
 * PropertyChanged only when the value differs. Every notification path ends in the string overload
 * of OnPropertyChanged. That overload checks the per-record LocalProperties.NotifyChanges flag
 * before raising the event.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using CardManager.Extensions;
using Newtonsoft.Json;
using SQLite;

namespace CardManager.Models.Base
{
    public class BaseModel : System.ComponentModel.INotifyPropertyChanged
    {
        Guid _internalId;

        [PrimaryKey]
        public Guid InternalID
        {
            get { return _internalId; }
            set { SetProperty(ref _internalId, value); }
        }

        /// <summary>
        /// In memory only. NotifyChanges false silences PropertyChanged for this record.
        /// </summary>
        [Ignore, JsonIgnore]
        public LocalPropertiesModel LocalProperties { get; } = new LocalPropertiesModel();

        bool _softDeleted;

        public bool SoftDeleted
        {
            get { return _softDeleted; }
            set { SetProperty(ref _softDeleted, value); }
        }

        /// <summary>
        /// Returns false when the default equality comparer finds the values equal, and then skips
        /// both onChanged and the event. Otherwise onChanged runs after the new value is stored and
        /// before the notification.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the property name from a lambda such as () =&gt; SoftDeleted. A body that is not a
        /// member access throws ArgumentException.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            if (property == null)
            {
                throw new ArgumentNullException();
            }

            var body = property.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException("The body must be a member expression");
            }
            OnPropertyChanged(body.Member.Name);
        }
        /// <summary>
        /// Forwards the caller's member name to the non-generic overload, so it is still subject to
        /// the NotifyChanges check.
        /// </summary>
        public void OnPropertyChanged<T>([CallerMemberName] string propertyName = " ")
        {
            OnPropertyChanged(propertyName);
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (LocalProperties.NotifyChanges)
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }

    public class LocalPropertiesModel
    {
        public bool NotifyChanges { get; set; } = true;
    }
}
