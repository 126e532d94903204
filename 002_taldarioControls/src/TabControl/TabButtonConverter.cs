using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace taldario.Controls.TabControl
{
    /// <summary>
    /// Lets the Forms designer write a TabButton as code: its parameterless constructor, with the
    /// properties set one by one after it.
    /// </summary>
    public class TabButtonConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor) && value is TabButton)
            {
                // Incomplete, so the designer still writes the properties.
                return new InstanceDescriptor(typeof(TabButton).GetConstructor(Type.EmptyTypes), null, false);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
