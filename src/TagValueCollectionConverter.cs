/*
 * Shows a TagValueCollection as an empty string while keeping it expandable; other values or
 * target types go to the base converter.
 */
using System;
using System.ComponentModel;
using Krs.Ats.IBNet;
using System.Globalization;

namespace IBosa
{
    class TagValueCollectionConverter : System.ComponentModel.ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            if (destType == typeof(string) && value is TagValueCollection)
            {
                return "";
            }

            return base.ConvertTo(context, culture, value, destType);
        }
    }
}
