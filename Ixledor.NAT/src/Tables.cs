/*
 * Declares a native record for one NAT translation entry and three calls that fill a
 * caller-supplied array of them for TCP, ICMP and UDP, each returning an int.
 */
using System.Runtime.InteropServices;

using Ixledor.NAT;

namespace Ixledor.NAT
{
	public class Tables
	{
		/// <summary>
		/// Sequential layout keeps the field order of the native struct, with default alignment
		/// padding after each ushort.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct NatTableEntry
		{
			public uint m_IpSrc;
			public ushort m_portSrc;
			public uint m_IpDst;
			public ushort m_portDst;
			public uint m_IpNAT;
			public ushort m_portNAT;
			public uint m_AdapterIndex;
			public ulong m_utilizationIn;
			public ulong m_utilizationOut;
			public ulong m_ulTimeStamp;
		}

		/// <summary>
		/// The caller allocates the array, and [In, Out] copies the native writes back into it.
		/// </summary>
		[DllImport("IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetNATTableTcpExt([In, Out] NatTableEntry[] table);

		[DllImport("IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetNATTableIcmpExt([In, Out] NatTableEntry[] table);

		[DllImport("IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetNATTableUdpExt([In, Out] NatTableEntry[] table);
	}
}
