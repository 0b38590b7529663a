/*
 * Exposes one entry of a TagValueCollection, chosen by position, as a property. The entry is named
 * "#" plus its position and is displayed under its tag. Its value is the TagValue itself, shown
 * through TagValueConverter.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Permissions;

namespace IBosa
{
    public class TagValueCollectionPropertyDescriptor : PropertyDescriptor
    {
        private TagValueCollection collection = null;
        private int index = -1;

        /// <summary>
        /// The property name comes from the position; for example, index 2 gives "#2".
        /// </summary>
        public TagValueCollectionPropertyDescriptor(TagValueCollection coll, int idx) : base("#" + idx, null)
        {
            this.collection = coll;
            this.index = idx;
        }
       
        public override bool CanResetValue(Object component)
        {
            return true;
        }
        
        public override Type ComponentType
        {
            get { return this.collection.GetType(); }
        }
        
        /// <summary>
        /// Ignores the component argument and reads from the captured collection at the stored
        /// index.
        /// </summary>
        public override object GetValue(Object component)
        {
            return this.collection[index];
        }
        
        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return this.collection[index].GetType(); }
        }

        public override AttributeCollection Attributes
        {
            get { return new AttributeCollection(null); }
        }

        public override void ResetValue(Object component)
        {
        }

        public override void SetValue(Object component, object value)
        {
        }
        
        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        public override TypeConverter Converter
        {
            get{return new TagValueConverter();}
        }

         /// <summary>
         /// Shows the entry's tag in place of the "#n" name.
         /// </summary>
         public override string DisplayName
        {
            get
            {
                return collection[index].Tag;
            }
        }
    }
    
}
