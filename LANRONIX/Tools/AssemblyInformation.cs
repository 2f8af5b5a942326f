/*
 * Reads the standard attributes of the process entry assembly. Each property returns the first
 * matching attribute's value, or an empty string when the attribute is absent, and Version returns
 * the full four-part version.
 */
using System.Reflection;

namespace LANRONIX.Tools
{
	public static class AssemblyInformation
	{
		/// <summary>
		/// The entry assembly is fixed once, when the type is initialized. It is null when the
		/// process was started from unmanaged code, and every property would then throw
		/// NullReferenceException.
		/// </summary>
		private static Assembly _asm = Assembly.GetEntryAssembly();

		public static string Title
		{
			get
			{
				object[] customAttributes = _asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), inherit: true);
				// Only the first attribute is used if several are present.
				if (customAttributes.Length > 0)
				{
					return ((AssemblyTitleAttribute)customAttributes[0]).Title;
				}
				return string.Empty;
			}
		}

		public static string Description
		{
			get
			{
				object[] customAttributes = _asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), inherit: true);
				if (customAttributes.Length > 0)
				{
					return ((AssemblyDescriptionAttribute)customAttributes[0]).Description;
				}
				return string.Empty;
			}
		}

		public static string Configuration
		{
			get
			{
				object[] customAttributes = _asm.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), inherit: true);
				if (customAttributes.Length > 0)
				{
					return ((AssemblyConfigurationAttribute)customAttributes[0]).Configuration;
				}
				return string.Empty;
			}
		}

		public static string Company
		{
			get
			{
				object[] customAttributes = _asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), inherit: true);
				if (customAttributes.Length > 0)
				{
					return ((AssemblyCompanyAttribute)customAttributes[0]).Company;
				}
				return string.Empty;
			}
		}

		public static string Product
		{
			get
			{
				object[] customAttributes = _asm.GetCustomAttributes(typeof(AssemblyProductAttribute), inherit: true);
				if (customAttributes.Length > 0)
				{
					return ((AssemblyProductAttribute)customAttributes[0]).Product;
				}
				return string.Empty;
			}
		}

		public static string Copyright
		{
			get
			{
				object[] customAttributes = _asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), inherit: true);
				if (customAttributes.Length > 0)
				{
					return ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
				}
				return string.Empty;
			}
		}

		public static string Trademark
		{
			get
			{
				object[] customAttributes = _asm.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), inherit: true);
				if (customAttributes.Length > 0)
				{
					return ((AssemblyTrademarkAttribute)customAttributes[0]).Trademark;
				}
				return string.Empty;
			}
		}

		public static string Version => _asm.GetName().Version.ToString();
	}
}
