/*
 * Exposes four per-interface counters from IxledorNAT.dll, each chosen by an interface GUID string
 * sent as ANSI and returned as a signed 64-bit value.
 */
using System;
using System.Runtime.InteropServices;

using Ixledor.NAT;

namespace Ixledor.NAT
{
	public class Stats
	{
		#region Stats

		/// <summary>
		/// In and Out are separate native calls, so reading both directions takes two calls rather
		/// than one snapshot.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern Int64 GetUtilizationIn ( [param:MarshalAs(UnmanagedType.LPStr)] string guid );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern Int64 GetUtilizationOut ( [param:MarshalAs(UnmanagedType.LPStr)] string guid );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern Int64 GetMaxThroughputIn ( [param:MarshalAs(UnmanagedType.LPStr)] string guid );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern Int64 GetMaxThroughputOut ( [param:MarshalAs(UnmanagedType.LPStr)] string guid );

		#endregion
	}
}
