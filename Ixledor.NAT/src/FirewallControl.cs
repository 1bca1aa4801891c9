/*
 * Declares static wrappers over IxledorNAT.dll that block clients by MAC string and manage
 * firewall entries keyed by a GUID string. Protocol and port rules are attached to an entry by
 * passing the same guid string used with AddFirewallEntry. RemoveFirewallEntry drops one entry by
 * that string, and FlushFirewall takes no argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixledor.NAT
{
	public class FirewallControl
	{
		#region DllImports

		/// <summary>
		/// Strings cross as ANSI pointers (LPStr) and the bool as a single byte (I1), so the native
		/// side receives a one-byte true or false.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void BlockClientInternet ( [param:MarshalAs(UnmanagedType.LPStr)] string mac,
			[param:MarshalAs(UnmanagedType.I1)] bool blocked );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void BlockClientLocal ( [param:MarshalAs(UnmanagedType.LPStr)] string mac,
			[param:MarshalAs(UnmanagedType.I1)] bool blocked );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void ClearBlockList ();

		/// <summary>
		/// The action value passes through as a raw Int32, and its meaning is set entirely on the
		/// native side.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void AddFirewallEntry ( 
			[param:MarshalAs(UnmanagedType.LPStr)] string guid, Int32 action );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void AddFirewallProtocolRuleToEntry ( 
			[param:MarshalAs(UnmanagedType.LPStr)] string guid, UInt32 proto );

		/// <summary>
		/// Each call adds one port to the entry, so several ports need several calls with the same
		/// guid.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void AddFirewallPortRuleToEntry ( 
			[param:MarshalAs(UnmanagedType.LPStr)] string guid, UInt32 port );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void RemoveFirewallEntry ( [param:MarshalAs(UnmanagedType.LPStr)] string guid );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void FlushFirewall ();



		#endregion
	}
}
