// Stand-in for the Welririx platform (not the real platform): display texts of enumerations. A member's
// display text is its [Description] if it has one, else its name.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Welririx.Core.Configuration
{
	public class EnumerationsConfig
	{
		public EnumerationUtil GetEnumerationUtil(Type enumType) => new EnumerationUtil(enumType);
	}

	public class EnumerationUtil
	{
		readonly Type enumType;

		public EnumerationUtil(Type enumType)
		{
			this.enumType = enumType;
		}

		public string GetDisplayText(object value) => DisplayText(enumType ?? value.GetType(), Enum.GetName(enumType ?? value.GetType(), value));

		/// <summary>The member whose name or display text is <paramref name="text"/>; default(T) for none.</summary>
		public static T GetValue<T>(string text)
		{
			if (string.IsNullOrEmpty(text)) return default(T);
			foreach (string name in Enum.GetNames(typeof(T)))
				if (string.Equals(name, text, StringComparison.OrdinalIgnoreCase) || string.Equals(DisplayText(typeof(T), name), text, StringComparison.OrdinalIgnoreCase))
					return (T)Enum.Parse(typeof(T), name);
			int n;
			return int.TryParse(text, out n) ? (T)Enum.ToObject(typeof(T), n) : default(T);
		}

		static string DisplayText(Type type, string name)
		{
			if (name == null) return "";
			DescriptionAttribute d = type.GetField(name)?.GetCustomAttribute<DescriptionAttribute>();
			return d != null ? d.Description : name;
		}
	}
}
