/*
 * Lets an enum such as UpdateSolution be shown and entered as the text of its Description
 * attributes. Members without a description fall back to their name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace LANRONIX.Tools
{
	class DescriptionEnumConverter : EnumConverter
	{
		Type _enumType = null;

		public DescriptionEnumConverter(Type type)
			: base(type)
		{
			_enumType = type;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			return destType == typeof(string);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			// For example, UpdateSolution.L1Vde4105Ns yields "L 1 NS / VDE 4105 NS".
			var fi = _enumType.GetField(Enum.GetName(_enumType, value));
			var dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

			if (dna != null)
				return dna.Description;
			return value.ToString();
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
		{
			return srcType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			foreach (var fi in _enumType.GetFields())
			{
				var dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

				if ((dna != null) && ((string)value == dna.Description))
					return Enum.Parse(_enumType, fi.Name);
			}
			// When no description matches, the text is parsed as a member name, and Enum.Parse
			// throws ArgumentException if nothing fits.
			return Enum.Parse(_enumType, (string)value);
		}
	}
}
