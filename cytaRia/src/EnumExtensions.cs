/*
 * Maps enum values to display text from their DescriptionAttribute, falling back to the member
 * name, and maps such text back to the value.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace cytaRia
{
	public static class EnumExtensions
	{
		public static string GetDescription( this Enum value )
		{
			// Combined flags or undefined values produce a ToString with no matching field, so
			// GetField returns null and the plain ToString is returned.
			var attribute = value.GetType().GetField( value.ToString() )?.GetCustomAttribute( typeof( DescriptionAttribute ) ) as DescriptionAttribute;
			if( attribute != null )
			{
				return attribute.Description;
			}

			return value.ToString();
		}

		public static T GetValueFromDescription< T >( this string description )
			where T : struct
		{
			Type type = typeof( T );
			if( !type.IsEnum )
			{
				throw new InvalidOperationException();
			}

			// A member with a description matches only on that exact, case-sensitive text; a
			// member without one matches on its name. When nothing matches, the method throws
			// ArgumentException.
			foreach( FieldInfo field in type.GetFields() )
			{
				var attribute = field.GetCustomAttribute( typeof( DescriptionAttribute ) ) as DescriptionAttribute;
				if( attribute != null )
				{
					if( attribute.Description == description )
					{
						return (T)field.GetValue( null );
					}
				}
				else
				{
					if( field.Name == description )
					{
						return (T)field.GetValue( null );
					}
				}
			}

			throw new ArgumentException( "Not found.", "description" );
		}
	}
}
