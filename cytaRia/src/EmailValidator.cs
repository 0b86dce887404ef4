/*
 * Checks e-mail address syntax with a case-insensitive regular expression, and flags addresses
 * whose local part begins with a common role name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace cytaRia
{
	public static class EMailValidator
	{
		const string EMAIL_VALIDATION_PATTERN = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";

		public static bool IsValid( string email )
		{
			if( string.IsNullOrEmpty( email ) )
			{
				throw new ArgumentNullException( "email" );
			}

			var regex = new Regex( EMAIL_VALIDATION_PATTERN, RegexOptions.IgnoreCase );
			// The local-part group can match nothing, so this extra test is what rejects addresses
			// like "@x.com".
			return regex.IsMatch( email ) && email[ 0 ] != '@';
		}

		public static readonly ICollection<string> RoleBasedEMails = new[] {
			"info@",
			"help@",
			"admin@",
			"biz@",
			"bizdev@",
			"support@",
			"faq@",
			"customerservice@",
			"press@",
			"sales@",
			"webmaster@",
			"abuse@",
			"postmaster@",
			"editor@",
			"hostmaster@",
			"investorrelations@",
			"jobs@",
			"marketing@",
			"media@",
			"noc@",
			"remove@",
			"request@",
			"root@",
			"security@",
			"spam@",
			"subscribe@",
			"usenet@",
			"users@",
			"uucp@",
			"www@",
			"news@",
			"enquiries@",
			"service@",
			"advertising@",
			"marketing@",
			"finance@",
			"accounting@",
			"billing@",
			"legal@",
			"jobs@",
			"hr@",
			"service@",
			"investors@",
			"board@",
			"ventas@"
		};

		public static bool IsRoleBased( string email )
		{
			if( string.IsNullOrEmpty( email ) )
			{
				throw new ArgumentNullException( "email" );
			}

			foreach( string role in RoleBasedEMails )
			{
				if( email.StartsWith( role, StringComparison.InvariantCultureIgnoreCase ) )
				{
					return true;
				}
			}

			return false;
		}
	}
}
