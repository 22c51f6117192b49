/*
 * Java proxy that stores the permission result, -1 until an answer comes, then pulses the shared
 * lock to wake any thread waiting on it.
 */
using UnityEngine;
using System.Threading;

namespace NativeGalleryNamespace
{
	public class NGPermissionCallbackAndroid : AndroidJavaProxy
	{
		private object threadLock;

		public int Result { get; private set; }

		public NGPermissionCallbackAndroid( object threadLock ) : base( "com.yasirkula.unity.NativeGalleryPermissionReceiver" )
		{
			Result = -1;
			this.threadLock = threadLock;
		}
		
		public void OnPermissionResult( int result )
		{
			Result = result;
			
			lock( threadLock )
			{
				Monitor.Pulse( threadLock );
			}
		}
	}
}
