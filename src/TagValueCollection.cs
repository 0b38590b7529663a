/*
 * Holds TagValue items and presents each one to property-browsing components as a property of its
 * own. GetProperties builds one TagValueCollectionPropertyDescriptor per position, so a property
 * grid lists the entries under their tags. The remaining ICustomTypeDescriptor members pass
 * through to TypeDescriptor's defaults for this object, with no custom editor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Krs.Ats.IBNet;


namespace IBosa
{

    public class TagValueCollection : CollectionBase, ICustomTypeDescriptor
    {
        public void Add(TagValue tv)
        {
            base.List.Add(tv);
        }

        public void Remove(TagValue tv)
        {
            base.List.Remove(tv);
        }

        /// <summary>
        /// Read-only access by position; an index outside 0 to Count - 1 throws.
        /// </summary>
        public TagValue this[int index]
        {
            get
            {
                return ((TagValue)base.List[index]);
            }
        }

        #region ICustomTypeDescriptor impl

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            // No custom editor is offered for the collection.
            return null;
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        /// <summary>
        /// Descriptors are built fresh on each call and hold a position, so they reflect the items
        /// present at the time of the call.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            // Create a collection object to hold property descriptors
            PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);

            // Iterate the list of tag values
            for (int i = 0; i < List.Count; i++)
            {

                // Create a property descriptor for the tag value item and add to the property descriptor collection
                TagValueCollectionPropertyDescriptor pd = new TagValueCollectionPropertyDescriptor(this, i);
                pds.Add(pd);
            }
            // return the property descriptor collection
            return pds;

        }

        /// <summary>
        /// The attribute filter is ignored; the same list as GetProperties is returned.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        /// <summary>
        /// Returning the collection makes it the component passed to each descriptor.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion

    }

}
