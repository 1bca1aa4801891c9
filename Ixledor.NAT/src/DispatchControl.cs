using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Reflection;

namespace Ixledor.NAT
{
	/// <summary>
	/// Used to interface with the NAT component to control multipath behaviour on the router.
	/// Note that an interface specified as PRIMARY, SECONDARY, or BACKUP can receive incoming traffic
	/// but can only send upstream when it is designated as the primary interface.  An interface 
	/// specified as NEVER will not receive incoming packets either.
	/// </summary>
	public class DispatchControl
	{
		static readonly log4net.ILog log = log4net.LogManager.GetLogger ( typeof (DispatchControl) );

		[Obfuscation ( Feature = "xml serializable", Exclude = false )]
		public enum DispatchConfigState
		{
			/// <summary>
			/// Values are passed to and from the driver as integers, so the order and numbering
			/// must stay as they are.
			/// </summary>
			PRIMARY = 0,
			SECONDARY,
			BACKUP,
			NEVER,
		};

		[Obfuscation ( Feature = "xml serializable", Exclude = false )]
		[DataContract]
		[StructLayout ( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public class InterfaceConfigData
		{
			/// <summary>
			/// Fixed 39-character inline ANSI buffer, so a longer GUID string is truncated on
			/// marshalling; the field order and sizes must match the native struct exactly.
			/// </summary>
			[DataMember] [MarshalAs ( UnmanagedType.ByValTStr,SizeConst=39 )] public string InterfaceGuid;
			[DataMember] public DispatchConfigState InterfaceMask;
		}

		[Obfuscation ( Feature = "xml serializable", Exclude = false )]
		[DataContract]
		[StructLayout ( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public class InterfaceStats
		{
			/// <summary>
			/// Layout is sequential and must match the native record, since PtrToStructure copies
			/// it field by field.
			/// </summary>
			[DataMember, MarshalAs ( UnmanagedType.ByValTStr,SizeConst=39 )] public string InterfaceGuid;
			[DataMember] public DispatchConfigState InterfaceMask;
			/// <summary>
			/// Marshalled as a single byte rather than the default four-byte Win32 BOOL, so the
			/// fields after it stay aligned with the native struct.
			/// </summary>
			[DataMember, MarshalAs ( UnmanagedType.I1 )] public bool Active;
			[DataMember] public UInt64 BandwidthMax;
			[DataMember] public UInt64 BandwidthCurrent;
			[DataMember] public double Latency;
			[DataMember] public double Reliability;
		}

		/// <summary>
		/// Get Interface Boost aggregation enabled.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern Boolean IsDispatchingLocal ();

		/// <summary>
		/// Enabled Interface Boost aggregation.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern void EnableLocalAggregation ();

		/// <summary>
		/// Disable Interface Boost aggregation.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern void DisableLocalAggregation ();

		/// <summary>
		/// Get Client Boost aggregation enabled.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern Boolean IsDispatchingClient ();

		/// <summary>
		/// Enable Client Boost aggregation.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern void EnableClientAggregation ();

		/// <summary>
		/// Disable Client Boost aggregation.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern void DisableClientAggregation ();

		/// <summary>
		/// Used to set the aggregation preferences for a specified interface.
		/// </summary>
		/// <param name="guid">Interface ID to set</param>
		/// <param name="state">State to assign interface</param>
		/// <returns>True if interface preference was set</returns>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern bool SetDispatchInterfaceState ( 
			[param:MarshalAs(UnmanagedType.LPStr)] string guid, DispatchConfigState state );

		/// <summary>
		/// Used to get the aggregation preferences for a specified interface.
		/// </summary>
		/// <param name="guid">Interface ID to retrieve state for</param>
		/// <returns>aggregation preference for interface</returns>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern DispatchConfigState GetDispatchInterfaceState ( 
			[param:MarshalAs(UnmanagedType.LPStr)] string guid );

		/// <summary>
		/// Used to clear the configuration for all interfaces.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern bool ClearDispatchInterfaceStates ();

		/// <summary>
		/// Used to retrieve a list of interfaces that are currently being utilized.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl )]
		private static extern IntPtr GetActiveDispatchInterfaces ( out Int32 size );

		/// <summary>
		/// Used to retrieve a list of all interfaces we have configured or detected.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl )]
		private static extern IntPtr GetConfiguredDispatchInterfaces ( out Int32 size );

		/// <summary>
		/// Used to retrieve a list of all interfaces with statistics.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl )]
		private static extern IntPtr GetDispatchInterfaceStats ( out Int32 size );

		/// <summary>
		/// Used to get the send interval in milliseconds.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern UInt16 GetLatencyInterval ();

		/// <summary>
		/// Used to set the send interval in milliseconds.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void SetLatencyInterval ( UInt16 interval );

		/// <summary>
		/// Used to get the latency history length.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern UInt16 GetLatencyHistoryLength ();

		/// <summary>
		/// Used to set the latency history length.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void SetLatencyHistoryLength ( UInt16 length );

		/// <summary>
		/// Used to get the IP to send the latency packets.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern UInt32 GetLatencyDestination ( Int32 index );

		/// <summary>
		/// Used to set the IP to send the latency packets.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		public static extern void SetLatencyDestination ( Int32 index, UInt32 ipAddressNetworkOrder );

		/// <summary>
		/// Used to get the state of latency collection.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern bool GetMetricLatencyEnabled ();

		/// <summary>
		/// Used to set the state of latency collection.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
        public static extern void SetMetricLatencyEnabled([MarshalAs(UnmanagedType.I1)] bool enabled);

		/// <summary>
		/// Used to get the state of reliability collection.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
		[ return: MarshalAs ( UnmanagedType.I1 ) ]
		public static extern bool GetMetricReliabilityEnabled ();

		/// <summary>
		/// Used to set the state of reliability collection.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true )]
        public static extern void SetMetricReliabilityEnabled([MarshalAs(UnmanagedType.I1)] bool enabled);

		/// <summary>
		/// Used to get the current latency for a given interface.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern double GetLatency ( [MarshalAs(UnmanagedType.LPStr)] string guid );

		/// <summary>
		/// Used to get the current reliability for a given interface.
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern double GetReliability ( [MarshalAs(UnmanagedType.LPStr)] string guid );

		/// <summary>
		/// Used to get the configuration setting
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern DispatchConfigState GetConfigState ( [MarshalAs(UnmanagedType.LPStr)] string guid );

		/// <summary>
		/// Deallocate memory allocated by the driver
		/// </summary>
		[DllImport ( "IxledorNAT.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern void Free ( IntPtr ptr );

		/// <summary>
		/// Used to retrieve a list of interfaces that are currently being utilized.
		/// </summary>
		public static string[] GetActiveInterfaces ()
		{
			// Any exception is swallowed, so a failure partway through returns just the names read
			// so far, and an empty array when the driver returns a null list.
			List<string> result = new List<string> ();
			int count;
			IntPtr list = IntPtr.Zero;

			try
			{
				list = GetActiveDispatchInterfaces ( out count );
				if ( list != IntPtr.Zero )
				{
					IntPtr curInterface = list;
					for ( int i = 0; i < count; i++ )
					{
						// Each slot in the returned block holds a pointer to a separate native
						// string; the string is copied to managed memory before it is passed back
						// to the driver's Free.
						IntPtr curString = Marshal.ReadIntPtr ( curInterface );
						result.Add ( Marshal.PtrToStringAnsi ( curString ) );
						Free ( curString );
						// Advance one pointer width, so the stride is 4 bytes in a 32-bit process
						// and 8 in a 64-bit one; going through Int64 avoids overflow on either.
						curInterface = new IntPtr ( curInterface.ToInt64() + IntPtr.Size );
					}
				}
			}
			catch ( Exception )
			{
				// swallow us
			}
			finally
			{
				// The outer pointer array is released last, after every entry it points to;
				// freeing it first would leave the loop reading released memory.
				if ( list != IntPtr.Zero )
					Free ( list );
			}

			return result.ToArray();
		}

		/// <summary>
		/// Used to retrieve a list of all interfaces we have configured or detected.
		/// </summary>
		public static InterfaceConfigData[] GetConfiguredInterfaces ()
		{
			// Errors are logged and the entries already read are still returned; a null list from
			// the driver gives an empty array.
			List<InterfaceConfigData> result = new List<InterfaceConfigData> ();
			int count;
			IntPtr list = IntPtr.Zero;

			try
			{
				list = GetConfiguredDispatchInterfaces ( out count );
				if ( list != IntPtr.Zero )
				{
					IntPtr curInterface = list;
					for ( int i = 0; i < count; i++ )
					{
						IntPtr curStruct = Marshal.ReadIntPtr ( curInterface );
						// PtrToStructure copies the native record into a new managed object, which
						// is why the native record can be released right after.
						result.Add ( (InterfaceConfigData)Marshal.PtrToStructure ( curStruct, typeof ( InterfaceConfigData ) ) );
						Free ( curStruct );
						curInterface = new IntPtr ( curInterface.ToInt64() + IntPtr.Size );
					}
				}
			}
			catch ( Exception exc )
			{
				log.Error ( "error in getconfiguredinterfases", exc );
			}
			finally
			{
				if ( list != IntPtr.Zero )
					Free ( list );
			}

			return result.ToArray ();
		}

		/// <summary>
		/// Used to retrieve a list of all interfaces we have configured or detected and
		/// their stats.
		/// </summary>
		public static InterfaceStats[] GetInterfacesStats ()
		{
			// Same ownership as the other list readers: each record and the outer array are
			// allocated by the driver and released with its Free.
			List<InterfaceStats> result = new List<InterfaceStats> ();
			int count;
			IntPtr list = IntPtr.Zero;

			try
			{
				list = GetDispatchInterfaceStats ( out count );
				if ( list != IntPtr.Zero )
				{
					IntPtr curInterface = list;
					for ( int i = 0; i < count; i++ )
					{
						IntPtr curStruct = Marshal.ReadIntPtr ( curInterface );
						result.Add ( (InterfaceStats)Marshal.PtrToStructure ( curStruct, typeof ( InterfaceStats ) ) );
						Free ( curStruct );
						curInterface = new IntPtr ( curInterface.ToInt64 () + IntPtr.Size );
					}
				}				
			}
			catch ( Exception exc )
			{
				log.Error ( "error in GetInterfacesStats", exc );
			}
			finally
			{
				if ( list != IntPtr.Zero )
					Free ( list );
			}

			return result.ToArray ();
		}
	}
}
