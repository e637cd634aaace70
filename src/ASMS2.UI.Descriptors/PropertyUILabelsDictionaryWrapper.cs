using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ASMS2.UI.Descriptors
{
    /// <summary>
    /// Exposes each key of Property.UILabels as a string property, so a property grid edits the
    /// dictionary values in place.
    /// </summary>
    public class PropertyUILabelsDictionaryWrapper : ICustomTypeDescriptor
    {
        // Description: Wrap the UI labels of a Property object so that
        // they can be edited in the property grid.

        // The descriptors of the wrapped labels.
        private PropertyDescriptorCollection _collection;

        // Expose the wrapped object.
        public ASMS2.BO.Property Property { get; set; }

        // Initialize with the supplied Property object.
        public PropertyUILabelsDictionaryWrapper(ASMS2.BO.Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            // Save a reference to the Property object.
            Property = property;

            // Initialize a collection object to describe the wrapped object.
            List<PropertyDescriptor> propertyList = new List<PropertyDescriptor>();
            // Descriptors are built once from the keys present now. Keys added to UILabels later
            // do not appear.
            foreach (string key in property.UILabels.Keys)
            {
                // The component type is the wrapper, so GetValue and SetValue receive the wrapper
                // rather than the Property.
                propertyList.Add(new UILabelPropertyDescriptor(typeof(PropertyUILabelsDictionaryWrapper), key, typeof(string), new Attribute[0]));
            }

            // Save the property collection.
            _collection = new PropertyDescriptorCollection(propertyList.ToArray());
        }

        #region ICustomTypeDescriptor Members

        // The following methods are not relavent for this object, so
        // the are just providing a default response.
        public AttributeCollection GetAttributes()
        {
            return new AttributeCollection();
        }

        public string GetClassName()
        {
            return string.Empty;
        }

        public string GetComponentName()
        {
            return string.Empty;
        }

        public TypeConverter GetConverter()
        {
            return new TypeConverter();
        }

        public EventDescriptor GetDefaultEvent()
        {
            return null;
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            // Return the default property descriptor, this is the first item
            // in the property collection.
            return _collection.Count > 0 ? _collection[0] : null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return new object();
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return null;
        }

        public EventDescriptorCollection GetEvents()
        {
            return null;
        }

        // This method is important because the PropertyGrid will use it to
        // populate the UI.
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Return the property collection that will be displayed in the UI.
            return _collection;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Return the property collection that will be displayed in the UI.
            return _collection;
        }

        /// <summary>
        /// The owner is the wrapper itself, matching the component type given to every descriptor.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion ICustomTypeDescriptor Members
    }


    /// <summary>
    /// Reads and writes the single UILabels entry named by this descriptor's Name.
    /// </summary>
    public class UILabelPropertyDescriptor : PropertyDescriptor
    {
        private Type _propertyType;
        private Type _componentType;
        private string _oldValue;

        public UILabelPropertyDescriptor(Type componentType, string propertyName, Type propertyType, Attribute[] attributes)
            : base(propertyName, attributes)
        {
            _propertyType = propertyType;
            _componentType = componentType;
        }

        public override bool CanResetValue(object component)
        {
            // Reset becomes available only after SetValue has recorded a previous value.
            if (_oldValue == null)
            {
                return false;
            }

            return true;
        }

        public override Type ComponentType
        {
            get { return _componentType; }
        }

        public override object GetValue(object component)
        {
            return (component as PropertyUILabelsDictionaryWrapper).Property.UILabels[Name];
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return _propertyType; }
        }

        public override void ResetValue(object component)
        {
            SetValue(component, _oldValue);
        }

        public override void SetValue(object component, object value)
        {
            PropertyUILabelsDictionaryWrapper wrapper = component as PropertyUILabelsDictionaryWrapper;
            // ??= keeps only the value seen before the first edit, so ResetValue restores that
            // value and not the latest one. If that value was null, the next edit captures again.
            _oldValue ??= wrapper.Property.UILabels[Name];
            wrapper.Property.UILabels[Name] = value as string;
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Returning false means no value is ever reported as changed from a default.
            return false;
        }
    }
}
