/*
 * Wraps the native start and close calls of IxledorNAT.dll and two queries that fill an
 * InterfaceConfigData record for the current upstream or downstream interface. The record is a
 * sequential-layout class passed [In, Out], so the native call writes into the very object the
 * caller supplied.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ixledor.NAT
{
	public class General
	{
		#region Structs

		[Obfuscation ( Feature = "xml serializable", Exclude = false )]
		[DataContract]
		[StructLayout ( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public class InterfaceConfigData
		{
			[DataMember] public UInt64 InterfaceIp;
			/// <summary>
			/// ByValArray with SizeConst 6 places the MAC inline as 6 bytes between the 64-bit
			/// fields rather than as a pointer.
			/// </summary>
			[DataMember, MarshalAs ( UnmanagedType.ByValArray, SizeConst = 6 )] public byte[] InterfaceMac;
			[DataMember] public UInt64 GatewayIp;
			[DataMember, MarshalAs ( UnmanagedType.ByValArray, SizeConst = 6 )] public byte[] GatewayMac;
			[DataMember] public UInt64 InterfaceMask;
		}

		#endregion

		#region General

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void NatInit ();

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void NatClose ();

		/// <summary>
		/// Pass a new InterfaceConfigData and read the results from that same instance after the
		/// call returns.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void GetCurrentInterfaceUpstreamExt ( 
			[In, Out] InterfaceConfigData netInt );

		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void GetCurrentInterfaceDownstreamExt ( 
			[In, Out] InterfaceConfigData netInt );
		#endregion
	}
}
