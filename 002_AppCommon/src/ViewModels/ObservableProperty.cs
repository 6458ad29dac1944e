/*
 * Declares an attribute that marks observable properties and an event-argument type for their
 * changes. Each attribute constructor fills one group of properties: either the name, read-only
 * flag and co-signalled property names, or a type and value for unit testing. The group a
 * constructor does not fill stays null or false. The event arguments pass the property's value
 * together with its name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using log4net;

namespace AppCommon.ViewModels
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ObservablePropertyAttribute : Attribute
    {
        /// <summary>
        /// Names the observable property, whether it is read only, and the properties that are
        /// signalled along with it.
        /// </summary>
        public ObservablePropertyAttribute(string name, bool isReadOnly = false, string[] propertiesToSignal = null)
        {
            Name = name;
            IsReadOnly = isReadOnly;
            PropertiesToSignal = propertiesToSignal;
        }

        /// <summary>
        /// Name, IsReadOnly and PropertiesToSignal stay null or false with this constructor.
        /// </summary>
        public ObservablePropertyAttribute(Type unitTestingType = null, object unitTestingValue = null)
        {
            UnitTestingType = unitTestingType;
            UnitTestingValue = unitTestingValue;
        }

        public string Name { get; }

        public bool IsReadOnly { get; }

        public string[] PropertiesToSignal { get; }

        public Type UnitTestingType { get; }

        public object UnitTestingValue { get; }
    }

    public class ObservablePropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Stores the value next to the property name that the base class keeps.
        /// </summary>
        public ObservablePropertyChangedEventArgs(string propertyName, object propertyValue) : base(propertyName)
        {
            PropertyValue = propertyValue;
        }

        public object PropertyValue { get; private set; }
    }
}
