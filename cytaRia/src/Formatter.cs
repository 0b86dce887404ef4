/*
 * Turns numbers, durations, byte counts and booleans into short English display text.
 * RoundTimeSpan and RoundByteLength choose a unit tier by magnitude. They rely on
 * ToPluralIfNeeded, whose suffix rules pick "s", "es" or "ies". SplitPascalCase cuts identifiers
 * into words at upper-case letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cytaRia
{
	/// <summary>
	/// Formats data for presentation.
	/// </summary>
	public static class Formatter
	{
		/// <summary>
		/// Picks the number of decimals that leaves significantDigits digits, with no exponent.
		/// Example: 0.01234 with 3 has floor(log10) = -2, so 3 - (-2) - 1 = 4 decimals, giving
		/// "0.0123". 123.456 with 2 has log10 + 1 ≥ 2, giving 0 decimals and "123". Zero, whose
		/// log10 is negative infinity, and values below 10^-max(10, significantDigits) get 1
		/// decimal. A null provider means the current culture.
		/// </summary>
		public static string ToFixedPointWithSignificantDigits( double value, int significantDigits, IFormatProvider provider = null )
		{
			double log10 = Math.Log10( Math.Abs( value ) );
			int decimalDigits = log10 + 1 >= significantDigits ? 0 : log10 < -Math.Max( 10, significantDigits ) ? 1 : significantDigits - (int)Math.Floor( log10 ) - 1;
			return value.ToString( "F" + decimalDigits.ToString(), provider );
		}

		/// <summary>
		/// Under a minute gives rounded seconds; under 5 minutes, minutes and seconds; under an
		/// hour, rounded minutes; under 5 hours, hours and minutes; under a day, rounded hours;
		/// under 5 days, days and hours; beyond that, rounded days. Two-unit tiers truncate, so
		/// 90.7 minutes gives "1 hour 30 minutes".
		/// </summary>
		public static string RoundTimeSpan( TimeSpan value )
		{
			if( value.TotalMinutes < 1 )
			{
				int seconds = (int)Math.Round( value.TotalSeconds );
				return string.Format( "{0} {1}", seconds, ToPluralIfNeeded( seconds, "second" ) );
			}

			if( value.TotalMinutes < 5 )
			{
				int minutes = value.Minutes;
				int seconds = value.Seconds;
				return string.Format( "{0} {1} {2} {3}", minutes, ToPluralIfNeeded( minutes, "minute" ), seconds, ToPluralIfNeeded( seconds, "second" ) );
			}

			if( value.TotalHours < 1 )
			{
				int minutes = (int)Math.Round( value.TotalMinutes );
				return string.Format( "{0} {1}", minutes, ToPluralIfNeeded( minutes, "minute" ) );
			}

			if( value.TotalHours < 5 )
			{
				int hours = value.Hours;
				int minutes = value.Minutes;
				return string.Format( "{0} {1} {2} {3}", hours, ToPluralIfNeeded( hours, "hour" ), minutes, ToPluralIfNeeded( minutes, "minute" ) );
			}

			if( value.TotalDays < 1 )
			{
				int hours = (int)Math.Round( value.TotalHours );
				return string.Format( "{0} {1}", hours, ToPluralIfNeeded( hours, "hour" ) );
			}

			if( value.TotalDays < 5 )
			{
				int days = value.Days;
				int hours = value.Hours;
				return string.Format( "{0} {1} {2} {3}", days, ToPluralIfNeeded( days, "day" ), hours, ToPluralIfNeeded( hours, "hour" ) );
			}

			{
				int days = (int)Math.Round( value.TotalDays );
				return string.Format( "{0} {1}", days, ToPluralIfNeeded( days, "day" ) );
			}
		}

		/// <summary>
		/// Units are powers of 1024. Below 10 of a unit the value shows one decimal; from 10 up it
		/// is rounded to a whole number. So 1536 gives "1.5 kilobytes" or "1.5 KB", and 20000 gives
		/// "20 kilobytes". Gigabytes is the largest unit, and numbers follow the current culture.
		/// </summary>
		public static string RoundByteLength( long length, bool shortNames = false )
		{
			if( length < 1024 )
			{
				if( !shortNames )
				{
					return string.Format( "{0} {1}", length, ToPluralIfNeeded( (int)length, "byte" ) );
				}

				return string.Format( "{0} B", length );
			}

			if( length < 10 * 1024 )
			{
				double kilobytes = length / 1024.0;
				if( !shortNames )
				{
					return string.Format( "{0:F1} kilobytes", kilobytes );
				}

				return string.Format( "{0:F1} KB", kilobytes );
			}

			if( length < 1024 * 1024 )
			{
				double kilobytes = Math.Round( length / 1024.0 );
				if( !shortNames )
				{
					return string.Format( "{0} kilobytes", kilobytes );
				}

				return string.Format( "{0} KB", kilobytes );
			}

			if( length < 10 * 1024 * 1024 )
			{
				double megabytes = length / ( 1024.0 * 1024 );
				if( !shortNames )
				{
					return string.Format( "{0:F1} megabytes", megabytes );
				}

				return string.Format( "{0:F1} MB", megabytes );
			}

			if( length < 1024 * 1024 * 1024 )
			{
				double megabytes = Math.Round( length / ( 1024.0 * 1024 ) );
				if( !shortNames )
				{
					return string.Format( "{0} megabytes", megabytes );
				}

				return string.Format( "{0} MB", megabytes );
			}

			// The 10L keeps the product in long arithmetic, since 10 * 1024^3 exceeds the int
			// range.
			if( length < 10L * 1024 * 1024 * 1024 )
			{
				double gigabytes = length / ( 1024.0 * 1024 * 1024 );
				if( !shortNames )
				{
					return string.Format( "{0:F1} gigabytes", gigabytes );
				}

				return string.Format( "{0:F1} GB", gigabytes );
			}

			{
				double gigabytes = Math.Round( length / ( 1024.0 * 1024 * 1024 ) );
				if( !shortNames )
				{
					return string.Format( "{0} gigabytes", gigabytes );
				}

				return string.Format( "{0} GB", gigabytes );
			}
		}

		public static string ToYesNo( bool value )
		{
			return value ? "yes" : "no";
		}

		/// <summary>
		/// Letters IsVowel treats as vowels after lower-casing; any other character before a final
		/// 'y' counts as a consonant.
		/// </summary>
		static readonly char[] vowelLetters = new[] { 'w', 'e', 'y', 'u', 'i', 'o', 'a' };

		/// <summary>
		/// Every quantity other than 1, including 0 and negatives, gets the plural. Without an
		/// explicit plural, "box" becomes "boxes", "city" becomes "cities", "day" becomes "days"
		/// and "file" becomes "files".
		/// </summary>
		public static string ToPluralIfNeeded( int quantity, string singular, string plural = null )
		{
			if( quantity == 1 )
			{
				return singular;
			}

			if( plural == null )
			{
				plural = singular.EndsWithSLikeSound() ? singular + "es" : singular.EndsWithConsonantAndY() ? singular.Substring( 0, singular.Length - 1 ) + "ies" : singular + "s";
			}

			return plural;
		}

		static bool EndsWithSLikeSound( this string word )
		{
			foreach( string suffix in new[] { "s", "x", "ch" } )
			{
				if( word.EndsWith( suffix, StringComparison.InvariantCultureIgnoreCase ) )
				{
					return true;
				}
			}

			return false;
		}

		static bool EndsWithConsonantAndY( this string word )
		{
			if( !word.EndsWith( "y", StringComparison.InvariantCultureIgnoreCase ) )
			{
				return false;
			}

			if( word.Length < 2 )
			{
				return false;
			}

			return !IsVowel( word[ word.Length - 2 ] );
		}

		static bool IsVowel( this char c )
		{
			return vowelLetters.Contains( char.ToLowerInvariant( c ) );
		}

		#region SplitPascalCase

		/// <summary>
		/// Splits the string into words, starting a new word at each upper-case letter.
		/// </summary>
		public static string[] SplitPascalCase( string strPascalCase )
		{
			// The first character always begins a word whatever its case, and each later
			// upper-case letter starts the next. So "PascalCaseX" gives "Pascal", "Case", "X";
			// "fooBar" gives "foo", "Bar"; and "ABC" gives "A", "B", "C".
			if( strPascalCase == null ) return null;
			if( strPascalCase.Length == 0 ) return new string[ 0 ];

			var words = new System.Collections.Generic.List<string>();

			int start = 0;
			do
			{
				int end = start + 1;
				for( ; end < strPascalCase.Length; ++end )
				{
					if( char.IsUpper( strPascalCase[ end ] ) )
					{
						break;
					}
				}

				words.Add( strPascalCase.Substring( start, end - start ) );
				start = end;
			} while( start < strPascalCase.Length );

			return words.ToArray();
		}

		#endregion
	}
}
