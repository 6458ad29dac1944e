using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Base for view models that raise change notifications both per instance and through one
    /// static event.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so it fires for a change on any instance; subscribers here are not tied to a
        /// single object's lifetime.
        /// </summary>
        public static event PropertyChangedEventHandler ObservablePropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void SignalPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            ObservablePropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores <paramref name="value"/> in <paramref name="field"/> when it differs, then signals
        /// <paramref name="myPublicPropertyName"/> and every name in <paramref name="alsoUpdate"/> and
        /// runs <paramref name="onChanged"/>.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetField<T>(ref T field, T value, Action onChanged = null, string[] alsoUpdate = null, [CallerMemberName] string myPublicPropertyName = null)
        {
            return SetField(ref field, value, null, onChanged, alsoUpdate, myPublicPropertyName);
        }

        /// <summary>
        /// Stores <paramref name="value"/> in <paramref name="field"/> when it differs and signals
        /// <paramref name="propertyName"/> and then each of <paramref name="propertiesToSignal"/>.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetField<T>(ref T field, T value, string[] propertiesToSignal, [CallerMemberName] string propertyName = null)
        {
            return SetField(ref field, value, null, null, propertiesToSignal, propertyName);
        }

        /// <summary>
        /// Stores <paramref name="value"/> in <paramref name="field"/> when it differs and signals
        /// <paramref name="propName"/>.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetField<T>(ref T field, T value, string propName)
        {
            return SetField(ref field, value, null, null, null, propName);
        }

        /// <summary>
        /// Stores <paramref name="value"/> in <paramref name="field"/> when it differs: runs
        /// <paramref name="onChanging"/> before the store and <paramref name="onChanged"/> after it,
        /// then signals <paramref name="propName"/> and every name in <paramref name="alsoUpdate"/>.
        /// Nothing runs and nothing is signalled when the value is the same.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetField<T>(ref T field, T value, Action onChanging, Action onChanged, string[] alsoUpdate = null, [CallerMemberName] string propName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            onChanging?.Invoke();
            field = value;
            onChanged?.Invoke();
            SignalPropertyChanged(propName);

            if (alsoUpdate != null)
            {
                foreach (var name in alsoUpdate)
                {
                    SignalPropertyChanged(name);
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the property <paramref name="targetPropertyName"/> of <paramref name="target"/> (a
        /// settings object the view model shows through) to <paramref name="value"/> when it differs,
        /// and signals <paramref name="propName"/>. Nothing happens while <paramref name="target"/>
        /// is null.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetField<T>(object target, string targetPropertyName, T value, [CallerMemberName] string propName = null)
        {
            return SetField(target, targetPropertyName, value, null, propName);
        }

        /// <summary>
        /// As the overload above, and also signals each of <paramref name="propertiesToSignal"/>
        /// after <paramref name="propName"/> when the value changed.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetField<T>(object target, string targetPropertyName, T value, string[] propertiesToSignal, [CallerMemberName] string propName = null)
        {
            if (target == null)
            {
                return false;
            }

            var property = target.GetType().GetProperty(targetPropertyName);
            if (property == null)
            {
                throw new ArgumentException($"{target.GetType().Name} has no property {targetPropertyName}.", nameof(targetPropertyName));
            }

            var current = property.GetValue(target);
            if (current is T currentValue && EqualityComparer<T>.Default.Equals(currentValue, value)
                || current == null && value == null)
            {
                return false;
            }

            property.SetValue(target, value);
            SignalPropertyChanged(propName);

            if (propertiesToSignal != null)
            {
                foreach (var name in propertiesToSignal)
                {
                    SignalPropertyChanged(name);
                }
            }

            return true;
        }
    }
}
