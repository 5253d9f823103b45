/*
 * Builds flat type names by recursion, joining generic arguments and array element types after
 * "Of".
 */
using System;
using System.Xml.Serialization;

namespace SerializableGenerics
{
	public static class SerializableGenerics
	{
		private const string OF = "Of";

		public static string GetKeyValuePairName(System.Type tKey, System.Type tValue)
		{
			return GetTypeName(tKey) + GetTypeName(tValue);
		}

		public static string GetTypeName(System.Type type)
		{
			string szName;
			if (type.IsGenericType)
			{
				// Drops the two-character arity suffix, so Dictionary<string,int> ("Dictionary`2")
				// becomes "DictionaryOfStringInt32".
				szName = type.Name.Substring(0, type.Name.Length - 2);
				szName += OF;
				System.Type[] typeArgs = type.GetGenericArguments();
				foreach (System.Type typeArg in typeArgs)
				{
					szName += GetTypeName(typeArg);
				}
			}
			else if (type.IsArray)
			{
				// An array's base type is System.Array, so int[] yields "ArrayOfInt32".
				szName = type.BaseType.Name;
				szName += OF;
				szName += GetTypeName(type.GetElementType());
			}
			else
			{
				szName = type.Name;
			}
			return szName;
		}
	}
}
