/*
 * Null-tolerant disposal helpers: each overload disposes only what is non-null and IDisposable.
 * SafeDisposeAndClear clears the caller's reference before disposing, so the reference is already
 * cleared even if Dispose throws.
 */
using System;
using System.Linq;

namespace cytaRia
{
	public static class DisposableHelper
	{
		public static void SafeDispose( this object o )
		{
			SafeDispose( o as IDisposable );
		}

		public static void SafeDispose( params object[] objects )
		{
			if( objects == null )
			{
				return;
			}

			foreach( IDisposable item in objects.OfType< IDisposable >() )
			{
				item.Dispose();
			}
		}

		public static void SafeDispose( IDisposable disposable )
		{
			if( disposable != null )
			{
				disposable.Dispose();
			}
		}

		public static void SafeDisposeAndClear< T >( ref T disposable )
			where T : IDisposable
		{
			if((object)disposable != null )
			{
				T temp = disposable;
				disposable = default( T );

				temp.Dispose();
			}
		}
	}
}
