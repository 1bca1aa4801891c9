/*
 * Exposes two native IxledorNAT.dll entry points as static methods that hand their single argument
 * to the native library.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixledor.NAT
{
	public class DhcpControl
	{
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void SetServerOffset ( Int32 portOffset );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void SetNxdomainIp ( UInt32 address );
	}
}
