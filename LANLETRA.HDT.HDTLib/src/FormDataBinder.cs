using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Binder for loading saved feature files. Only the program's own types and plain values
	/// (primitives, strings, enums, arrays and the collections that hold them) are read; any other
	/// type named in a file is refused with a SerializationException, as a damaged file is.
	/// </summary>
	public class FormDataBinder : SerializationBinder
	{
		static readonly string[] m_plainTypes = {
			"System.Collections.ArrayList", "System.Collections.Hashtable",
			"System.Collections.Specialized.StringCollection",
			"System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2",
			"System.Collections.Generic.KeyValuePair`2", "System.Collections.Generic.GenericEqualityComparer`1",
			"System.Collections.Generic.ObjectEqualityComparer`1", "System.Collections.Generic.EnumEqualityComparer`1",
			"System.Drawing.Color", "System.Drawing.Point", "System.Drawing.Size", "System.Drawing.Rectangle" };

		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsAllowed(type))
				throw new SerializationException("Type not allowed in a saved file: " + typeName);
			return type;
		}

		static bool IsAllowed(Type type)
		{
			if (type.IsArray)
				return IsAllowed(type.GetElementType());
			if (type.IsGenericType)
			{
				foreach (Type argument in type.GetGenericArguments())
				{
					if (!IsAllowed(argument))
						return false;
				}
				type = type.GetGenericTypeDefinition();
			}
			string assembly = type.Assembly.GetName().Name;
			return assembly.StartsWith("LANLETRA.HDT.") || assembly == "HDTApplication"
				|| type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime) || Array.IndexOf(m_plainTypes, type.FullName) >= 0;
		}
	}
}
