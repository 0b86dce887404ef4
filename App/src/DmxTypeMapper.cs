public sealed class DmxTypeMapper
{
	/// <summary>
	/// DmxTypeCount must be initialised before typesByName, because BuildTypeLookup sizes and loops
	/// by it, so the field order matters.
	/// </summary>
	public static readonly int DmxTypeCount = System.Enum.GetValues(typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType)).Length;
	private static readonly System.Collections.Generic.Dictionary<string, evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType> typesByName = BuildTypeLookup();
	private static string[] typeNames = BuildTypeNames();

	public static evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType ParseType(string name)
	{
		// Names not found, including those in a different case, give AT_UNKNOWN; a null name
		// throws from the dictionary.
		if (typesByName.ContainsKey(name))
		{
			return typesByName[name];
		}
		return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_UNKNOWN;
	}

	public static string GetTypeName(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType type)
	{
		// This indexes by the enum's numeric value, which assumes the values run 0..n-1 in
		// declaration order.
		return typeNames[(int)type];
	}

	public static bool IsArrayType(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType type)
	{
		// Treats every value from 15 upward as an array type, so it relies on the enum's ordering.
		return (int)type >= 15;
	}

	private static System.Collections.Generic.Dictionary<string, evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType> BuildTypeLookup()
	{
		System.Collections.Generic.Dictionary<string, evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType> lookup = new System.Collections.Generic.Dictionary<string, evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType>(DmxTypeCount);
		System.Array values = System.Enum.GetValues(typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType));
		string[] names = System.Enum.GetNames(typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType));
		for (int i = 0; i < DmxTypeCount; i++)
		{
			// Strips a three-character prefix and lowercases, so AT_INT becomes "int"; a duplicate
			// result would make Add throw.
			string name = names[i].ToLowerInvariant().Substring(3);
			lookup.Add(name, ((evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType)(values.GetValue(i))));
		}
		return lookup;
	}

	private static string[] BuildTypeNames()
	{
		string[] names = System.Enum.GetNames(typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType));
		string[] result = new string[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			result[i] = names[i].ToLowerInvariant().Substring(3);
		}
		return result;
	}

	public static evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType GetDmxType(System.Type type)
	{
		// Checked before the scalar types, so DmxElementRef and every DmxElement subtype map to
		// AT_ELEMENT.
		if (type == typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElementRef) || typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement).IsAssignableFrom(type))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT;
		}
		if (type == typeof(int))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_INT;
		}
		if (type == typeof(float))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_FLOAT;
		}
		if (type == typeof(bool))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BOOL;
		}
		if (type == typeof(string))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_STRING;
		}
		if (type == typeof(byte[]))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BINARY;
		}
		if (type == typeof(System.TimeSpan))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_TIME;
		}
		if (type == typeof(SharpDX.Color))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_COLOR;
		}
		if (type == typeof(SharpDX.Vector2))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR2;
		}
		if (type == typeof(SharpDX.Vector3))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR3;
		}
		if (type == typeof(SharpDX.Vector4))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR4;
		}
		if (type == typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxQAngle))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QANGLE;
		}
		if (type == typeof(SharpDX.Quaternion))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QUATERNION;
		}
		if (type == typeof(SharpDX.Matrix))
		{
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VMATRIX;
		}
		// Arrays are matched by element type; an array of DmxElementRef is not matched and gives
		// AT_UNKNOWN.
		if (type.IsArray)
		{
			if (typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxElement).IsAssignableFrom(type.GetElementType()))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_ELEMENT_ARRAY;
			}
			if (type.GetElementType() == typeof(int))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_INT_ARRAY;
			}
			if (type.GetElementType() == typeof(float))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_FLOAT_ARRAY;
			}
			if (type.GetElementType() == typeof(bool))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BOOL_ARRAY;
			}
			if (type.GetElementType() == typeof(string))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_STRING_ARRAY;
			}
			if (type.GetElementType() == typeof(byte[]))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_BINARY_ARRAY;
			}
			if (type.GetElementType() == typeof(System.TimeSpan))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_TIME_ARRAY;
			}
			if (type.GetElementType() == typeof(SharpDX.Color))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_COLOR_ARRAY;
			}
			if (type.GetElementType() == typeof(SharpDX.Vector2))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR2_ARRAY;
			}
			if (type.GetElementType() == typeof(SharpDX.Vector3))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR3_ARRAY;
			}
			if (type.GetElementType() == typeof(SharpDX.Vector4))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VECTOR4_ARRAY;
			}
			if (type.GetElementType() == typeof(evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxQAngle))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QANGLE_ARRAY;
			}
			if (type.GetElementType() == typeof(SharpDX.Quaternion))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_QUATERNION_ARRAY;
			}
			if (type.GetElementType() == typeof(SharpDX.Matrix))
			{
				return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_VMATRIX_ARRAY;
			}
			return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_UNKNOWN;
		}
		return evveTix.CharacterAnimation.ImportExport.ValveDMX.DmxType.AT_UNKNOWN;
	}
}
