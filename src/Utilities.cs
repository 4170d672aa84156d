using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using GolemArcana;

/// <summary>
/// Small helpers shared across the game: paths, reflection lookups that climb the class chain,
/// layers of object trees and number formatting.
/// </summary>
public static class Utilities
{
	private const BindingFlags ALL_MEMBERS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

	public static string CombineAsPath(string first, string second)
	{
		return Path.Combine(first, second);
	}

	/// <summary>
	/// True when the name holds a character no file name may hold.
	/// </summary>
	public static bool FilenameContainsIllegalCharacters(string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			return false;
		}
		char[] illegal = Path.GetInvalidFileNameChars();
		for (int i = 0; i < fileName.Length; i++)
		{
			char c = fileName[i];
			if (Array.IndexOf(illegal, c) >= 0 || c == '/' || c == '\\' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|')
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Finds a field of any visibility on the type or the first base class that declares it.
	/// </summary>
	public static FieldInfo GetFieldComprehensive(string name, Type type)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			FieldInfo field = t.GetField(name, ALL_MEMBERS);
			if (field != null)
			{
				return field;
			}
		}
		return null;
	}

	public static PropertyInfo GetPropertyComprehensive(string name, Type type)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			PropertyInfo property = t.GetProperty(name, ALL_MEMBERS);
			if (property != null)
			{
				return property;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds a method of any visibility up the class chain; with parameter types the overload
	/// taking exactly those is chosen, without them the first method of that name.
	/// </summary>
	public static MethodInfo GetMethodComprehensive(string name, Type type, Type[] parameterTypes)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			if (parameterTypes != null)
			{
				MethodInfo method = t.GetMethod(name, ALL_MEMBERS, null, parameterTypes, null);
				if (method != null)
				{
					return method;
				}
			}
			else
			{
				MethodInfo[] methods = t.GetMethods(ALL_MEMBERS);
				for (int i = 0; i < methods.Length; i++)
				{
					if (methods[i].Name == name)
					{
						return methods[i];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Finds a type by its name without assembly, searching every loaded assembly; the name may
	/// carry its namespace or not.
	/// </summary>
	public static Type GetTypeFromAssemblyUnQualifiedName(string typeName)
	{
		Type type = Type.GetType(typeName);
		if (type != null)
		{
			return type;
		}
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			type = assembly.GetType(typeName);
			if (type != null)
			{
				return type;
			}
		}
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types;
			}
			for (int i = 0; i < types.Length; i++)
			{
				if (types[i] != null && types[i].Name == typeName)
				{
					return types[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Escapes a string for writing inside a C# string literal.
	/// </summary>
	public static string EscapedString(string text)
	{
		StringBuilder builder = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			switch (c)
			{
				case '\\': builder.Append("\\\\"); break;
				case '"': builder.Append("\\\""); break;
				case '\n': builder.Append("\\n"); break;
				case '\r': builder.Append("\\r"); break;
				case '\t': builder.Append("\\t"); break;
				default: builder.Append(c); break;
			}
		}
		return builder.ToString();
	}

	public static string Join(string separator, IEnumerable values)
	{
		StringBuilder builder = new StringBuilder();
		if (values == null)
		{
			return string.Empty;
		}
		bool first = true;
		foreach (object value in values)
		{
			if (!first)
			{
				builder.Append(separator);
			}
			builder.Append(value == null ? "null" : value.ToString());
			first = false;
		}
		return builder.ToString();
	}

	/// <summary>
	/// A participant as logs name it: its name and its id.
	/// </summary>
	public static string DebugName(ICombatParticipant participant)
	{
		if (participant == null)
		{
			return "null";
		}
		return string.Format("{0}[{1}]", participant.Name, participant.PID);
	}

	/// <summary>
	/// A number with its sign: "+2", "-1", "0".
	/// </summary>
	public static string PositiveNegativeNumber(int value)
	{
		return value > 0 ? "+" + value : value.ToString();
	}

	public static string PositiveNegativeNumberString(string value)
	{
		int number;
		if (int.TryParse(value, out number))
		{
			return PositiveNegativeNumber(number);
		}
		return value;
	}

	/// <summary>
	/// Pads the text on the left with zeros to the length: "5" to 3 gives "005".
	/// </summary>
	public static string AppendZerosTillLength(string text, int length)
	{
		return text.PadLeft(length, '0');
	}

	/// <summary>
	/// Takes the padding zeros off the front of a compact id: "0012" gives "12", "005" gives "5".
	/// </summary>
	public static string RemoveZeros(string text)
	{
		return text.TrimStart('0');
	}

	/// <summary>
	/// Puts the object and everything under it on the layer.
	/// </summary>
	public static void SetLayerInChildren(this Transform root, int layer)
	{
		root.gameObject.layer = layer;
		SetLayerInChildrenOnly(root, layer);
	}

	/// <summary>
	/// Puts everything under the object on the layer, leaving the object itself as it is.
	/// </summary>
	public static void SetLayerInChildrenOnly(this Transform root, int layer)
	{
		for (int i = 0; i < root.childCount; i++)
		{
			SetLayerInChildren(root.GetChild(i), layer);
		}
	}
}
