/*
 * Shows a TagValue as its Value string; any other value or target type is converted by the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using Krs.Ats.IBNet;
using System.Globalization;

namespace IBosa
{
    class TagValueConverter : System.ComponentModel.TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            if (destType == typeof(string) && value is TagValue)
            {
                return ((TagValue)value).Value;
            }

            return base.ConvertTo(context, culture, value, destType);
        }
    }
}
