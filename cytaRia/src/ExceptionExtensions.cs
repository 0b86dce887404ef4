/*
 * Helpers that read an exception chain: joining messages from outermost to innermost, and
 * flattening wrapper exceptions into the exceptions they carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace cytaRia
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// Messages are separated by newlines; a null exception gives an empty string.
		/// </summary>
		public static string GetMessageStack( this Exception exception )
		{
			var sb = new StringBuilder();
			while( exception != null )
			{
				if( sb.Length > 0 )
				{
					sb.AppendLine();
				}

				sb.Append( exception.Message );
				exception = exception.InnerException;
			}

			return sb.ToString();
		}

		public static Exception UnwrapOne( this Exception exception )
		{
			// An AggregateException with no inner exceptions unwraps to nothing, so First throws
			// InvalidOperationException.
			return exception.Unwrap().First();
		}

		/// <summary>
		/// Returns multiple exceptions when AggregateException or TargetInvocationException.
		/// </summary>
		public static IEnumerable< Exception > Unwrap( this Exception exception )
		{
			var targetInvocationException = exception as TargetInvocationException;
			if( targetInvocationException != null )
			{
				return targetInvocationException.InnerException.Unwrap();
			}

			var aggregateException = exception as AggregateException;
			if( aggregateException != null )
			{
				// Recursion flattens nested wrappers: an AggregateException holding a
				// TargetInvocationException around X yields X.
				return aggregateException.InnerExceptions.SelectMany( Unwrap );
			}

			return new[] { exception };
		}
	}
}
