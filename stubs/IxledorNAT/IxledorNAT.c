/*
 * Stand-in for the native NAT driver IxledorNAT.dll, a device driver that is not here.
 * It exports every entry point that Ixledor.NAT declares, so the wrappers run on Linux:
 *   gcc -shared -fPIC -o IxledorNAT.dll.so IxledorNAT.c
 * and put the folder on LD_LIBRARY_PATH (or the file beside the program).
 *
 * NatInit reads the network file named by IXLEDORNAT_NETWORK, one item a line, '#' for comments:
 *   upstream   IP MAC GATEWAY-IP GATEWAY-MAC MASK        (downstream the same)
 *   interface  GUID BW-MAX BW-CURRENT LATENCY RELIABILITY UTIL-IN UTIL-OUT MAX-IN MAX-OUT
 *   tcp|udp|icmp SRC-IP SRC-PORT DST-IP DST-PORT NAT-IP NAT-PORT ADAPTER UTIL-IN UTIL-OUT TIMESTAMP
 * Addresses are dotted quads and aa:bb:cc:dd:ee:ff, held in network byte order.
 * It holds at most MAX_ENTRIES (256) NAT entries a protocol, the room the caller allocates.
 * What the API sets it reads back; DHCP and firewall calls keep their state and write one line
 * each to the file named by IXLEDORNAT_LOG, or to stderr when that is unset.
 */
#include <arpa/inet.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define GUID_LEN 39
#define MAX_INTERFACES 64
#define MAX_ENTRIES 256
#define MAX_DESTINATIONS 16
#define MAX_MACS 64
#define MAX_RULES 16
#define MAX_FIREWALL 64

enum { PRIMARY = 0, SECONDARY, BACKUP, NEVER };

typedef struct {
	uint64_t InterfaceIp;
	uint8_t InterfaceMac[6];
	uint64_t GatewayIp;
	uint8_t GatewayMac[6];
	uint64_t InterfaceMask;
} NetInterface;

typedef struct {
	char InterfaceGuid[GUID_LEN];
	int InterfaceMask;
} InterfaceConfigData;

typedef struct {
	char InterfaceGuid[GUID_LEN];
	int InterfaceMask;
	bool Active;
	uint64_t BandwidthMax;
	uint64_t BandwidthCurrent;
	double Latency;
	double Reliability;
} InterfaceStats;

typedef struct {
	uint32_t m_IpSrc;
	uint16_t m_portSrc;
	uint32_t m_IpDst;
	uint16_t m_portDst;
	uint32_t m_IpNAT;
	uint16_t m_portNAT;
	uint32_t m_AdapterIndex;
	uint64_t m_utilizationIn;
	uint64_t m_utilizationOut;
	uint64_t m_ulTimeStamp;
} NatTableEntry;

typedef struct {
	InterfaceStats stats;
	bool inFile;
	int64_t utilIn, utilOut, maxIn, maxOut;
} Interface;

typedef struct {
	NatTableEntry entries[MAX_ENTRIES];
	int count;
} NatTable;

typedef struct {
	char macs[MAX_MACS][18];
	int count;
} MacList;

typedef struct {
	char guid[GUID_LEN];
	int action;
	uint32_t protos[MAX_RULES], ports[MAX_RULES];
	int protoCount, portCount;
} FirewallEntry;

static struct {
	NetInterface upstream, downstream;
	Interface interfaces[MAX_INTERFACES];
	int interfaceCount;
	NatTable tcp, udp, icmp;
	bool localAggregation, clientAggregation;
	uint16_t latencyInterval, latencyHistoryLength;
	uint32_t latencyDestinations[MAX_DESTINATIONS];
	bool metricLatency, metricReliability;
	int32_t serverOffset;
	uint32_t nxdomainIp;
	MacList blockedInternet, blockedLocal;
	FirewallEntry firewall[MAX_FIREWALL];
	int firewallCount;
} nat;

static void logCall ( const char *format, ... )
{
	const char *path = getenv ( "IXLEDORNAT_LOG" );
	FILE *out = path ? fopen ( path, "a" ) : stderr;
	va_list args;
	if ( !out )
		return;
	va_start ( args, format );
	vfprintf ( out, format, args );
	va_end ( args );
	fputc ( '\n', out );
	if ( out != stderr )
		fclose ( out );
}

static uint32_t parseIp ( const char *text )
{
	struct in_addr address = { 0 };
	inet_pton ( AF_INET, text, &address );
	return address.s_addr;
}

static void parseMac ( const char *text, uint8_t mac[6] )
{
	unsigned int b[6] = { 0 };
	sscanf ( text, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5] );
	for ( int i = 0; i < 6; i++ )
		mac[i] = (uint8_t)b[i];
}

static Interface *findInterface ( const char *guid )
{
	for ( int i = 0; guid && i < nat.interfaceCount; i++ )
		if ( strncmp ( nat.interfaces[i].stats.InterfaceGuid, guid, GUID_LEN - 1 ) == 0 )
			return &nat.interfaces[i];
	return NULL;
}

static Interface *findOrAddInterface ( const char *guid )
{
	Interface *item = findInterface ( guid );
	if ( item || !guid || nat.interfaceCount == MAX_INTERFACES )
		return item;
	item = &nat.interfaces[nat.interfaceCount++];
	memset ( item, 0, sizeof *item );
	strncpy ( item->stats.InterfaceGuid, guid, GUID_LEN - 1 );
	return item;
}

static void parseNetInterface ( const char *line, NetInterface *netInt )
{
	char ip[64], mac[64], gatewayIp[64], gatewayMac[64], mask[64];
	if ( sscanf ( line, "%*s %63s %63s %63s %63s %63s", ip, mac, gatewayIp, gatewayMac, mask ) != 5 )
		return;
	netInt->InterfaceIp = parseIp ( ip );
	parseMac ( mac, netInt->InterfaceMac );
	netInt->GatewayIp = parseIp ( gatewayIp );
	parseMac ( gatewayMac, netInt->GatewayMac );
	netInt->InterfaceMask = parseIp ( mask );
}

static void parseInterface ( const char *line )
{
	char guid[64];
	Interface *item;
	if ( sscanf ( line, "%*s %63s", guid ) != 1 || !( item = findOrAddInterface ( guid ) ) )
		return;
	item->inFile = true;
	sscanf ( line, "%*s %*s %lu %lu %lf %lf %ld %ld %ld %ld", &item->stats.BandwidthMax, &item->stats.BandwidthCurrent,
		&item->stats.Latency, &item->stats.Reliability, &item->utilIn, &item->utilOut, &item->maxIn, &item->maxOut );
}

static void parseEntry ( const char *line, NatTable *table )
{
	char src[64], dst[64], natIp[64];
	unsigned int srcPort, dstPort, natPort;
	NatTableEntry *entry;
	if ( table->count == MAX_ENTRIES )
		return;
	entry = &table->entries[table->count];
	memset ( entry, 0, sizeof *entry );
	if ( sscanf ( line, "%*s %63s %u %63s %u %63s %u %u %lu %lu %lu", src, &srcPort, dst, &dstPort, natIp, &natPort,
		&entry->m_AdapterIndex, &entry->m_utilizationIn, &entry->m_utilizationOut, &entry->m_ulTimeStamp ) != 10 )
		return;
	entry->m_IpSrc = parseIp ( src );
	entry->m_portSrc = (uint16_t)srcPort;
	entry->m_IpDst = parseIp ( dst );
	entry->m_portDst = (uint16_t)dstPort;
	entry->m_IpNAT = parseIp ( natIp );
	entry->m_portNAT = (uint16_t)natPort;
	table->count++;
}

/* General */

void NatClose ( void )
{
	memset ( &nat, 0, sizeof nat );
}

void NatInit ( void )
{
	const char *path = getenv ( "IXLEDORNAT_NETWORK" );
	FILE *in = path ? fopen ( path, "r" ) : NULL;
	char line[512], kind[32];

	NatClose ();
	if ( !in )
		return;
	while ( fgets ( line, sizeof line, in ) )
	{
		char *comment = strchr ( line, '#' );
		if ( comment )
			*comment = '\0';
		if ( sscanf ( line, "%31s", kind ) != 1 )
			continue;
		if ( strcmp ( kind, "upstream" ) == 0 )
			parseNetInterface ( line, &nat.upstream );
		else if ( strcmp ( kind, "downstream" ) == 0 )
			parseNetInterface ( line, &nat.downstream );
		else if ( strcmp ( kind, "interface" ) == 0 )
			parseInterface ( line );
		else if ( strcmp ( kind, "tcp" ) == 0 )
			parseEntry ( line, &nat.tcp );
		else if ( strcmp ( kind, "udp" ) == 0 )
			parseEntry ( line, &nat.udp );
		else if ( strcmp ( kind, "icmp" ) == 0 )
			parseEntry ( line, &nat.icmp );
	}
	fclose ( in );
}

void GetCurrentInterfaceUpstreamExt ( NetInterface *netInt )
{
	*netInt = nat.upstream;
}

void GetCurrentInterfaceDownstreamExt ( NetInterface *netInt )
{
	*netInt = nat.downstream;
}

/* DhcpControl */

void SetServerOffset ( int32_t portOffset )
{
	nat.serverOffset = portOffset;
	logCall ( "SetServerOffset %d", portOffset );
}

void SetNxdomainIp ( uint32_t address )
{
	nat.nxdomainIp = address;
	logCall ( "SetNxdomainIp %u", address );
}

/* DispatchControl */

bool IsDispatchingLocal ( void ) { return nat.localAggregation; }
void EnableLocalAggregation ( void ) { nat.localAggregation = true; }
void DisableLocalAggregation ( void ) { nat.localAggregation = false; }
bool IsDispatchingClient ( void ) { return nat.clientAggregation; }
void EnableClientAggregation ( void ) { nat.clientAggregation = true; }
void DisableClientAggregation ( void ) { nat.clientAggregation = false; }

bool SetDispatchInterfaceState ( const char *guid, int state )
{
	Interface *item = findOrAddInterface ( guid );
	if ( !item )
		return false;
	item->stats.InterfaceMask = state;
	return true;
}

int GetDispatchInterfaceState ( const char *guid )
{
	Interface *item = findInterface ( guid );
	return item ? item->stats.InterfaceMask : PRIMARY;
}

int GetConfigState ( const char *guid )
{
	return GetDispatchInterfaceState ( guid );
}

bool ClearDispatchInterfaceStates ( void )
{
	int kept = 0;
	for ( int i = 0; i < nat.interfaceCount; i++ )
	{
		if ( !nat.interfaces[i].inFile )
			continue;
		nat.interfaces[kept] = nat.interfaces[i];
		nat.interfaces[kept++].stats.InterfaceMask = PRIMARY;
	}
	nat.interfaceCount = kept;
	return true;
}

/* Each list is a malloc'd array of pointers to malloc'd items, released by the caller through Free. */
static void **newList ( int32_t *size )
{
	*size = 0;
	return malloc ( sizeof ( void * ) * ( nat.interfaceCount ? nat.interfaceCount : 1 ) );
}

void *GetActiveDispatchInterfaces ( int32_t *size )
{
	void **list = newList ( size );
	for ( int i = 0; list && i < nat.interfaceCount; i++ )
		if ( nat.interfaces[i].stats.InterfaceMask != NEVER )
			list[( *size )++] = strdup ( nat.interfaces[i].stats.InterfaceGuid );
	return list;
}

void *GetConfiguredDispatchInterfaces ( int32_t *size )
{
	void **list = newList ( size );
	for ( int i = 0; list && i < nat.interfaceCount; i++ )
	{
		InterfaceConfigData *item = calloc ( 1, sizeof *item );
		memcpy ( item->InterfaceGuid, nat.interfaces[i].stats.InterfaceGuid, GUID_LEN );
		item->InterfaceMask = nat.interfaces[i].stats.InterfaceMask;
		list[( *size )++] = item;
	}
	return list;
}

void *GetDispatchInterfaceStats ( int32_t *size )
{
	void **list = newList ( size );
	for ( int i = 0; list && i < nat.interfaceCount; i++ )
	{
		InterfaceStats *item = malloc ( sizeof *item );
		*item = nat.interfaces[i].stats;
		item->Active = item->InterfaceMask != NEVER;
		list[( *size )++] = item;
	}
	return list;
}

void Free ( void *ptr )
{
	free ( ptr );
}

uint16_t GetLatencyInterval ( void ) { return nat.latencyInterval; }
void SetLatencyInterval ( uint16_t interval ) { nat.latencyInterval = interval; }
uint16_t GetLatencyHistoryLength ( void ) { return nat.latencyHistoryLength; }
void SetLatencyHistoryLength ( uint16_t length ) { nat.latencyHistoryLength = length; }

uint32_t GetLatencyDestination ( int32_t index )
{
	return index >= 0 && index < MAX_DESTINATIONS ? nat.latencyDestinations[index] : 0;
}

void SetLatencyDestination ( int32_t index, uint32_t ipAddressNetworkOrder )
{
	if ( index >= 0 && index < MAX_DESTINATIONS )
		nat.latencyDestinations[index] = ipAddressNetworkOrder;
}

bool GetMetricLatencyEnabled ( void ) { return nat.metricLatency; }
void SetMetricLatencyEnabled ( bool enabled ) { nat.metricLatency = enabled; }
bool GetMetricReliabilityEnabled ( void ) { return nat.metricReliability; }
void SetMetricReliabilityEnabled ( bool enabled ) { nat.metricReliability = enabled; }

double GetLatency ( const char *guid )
{
	Interface *item = findInterface ( guid );
	return item ? item->stats.Latency : 0;
}

double GetReliability ( const char *guid )
{
	Interface *item = findInterface ( guid );
	return item ? item->stats.Reliability : 0;
}

/* FirewallControl */

static void setBlocked ( MacList *list, const char *mac, bool blocked )
{
	int i = 0;
	while ( i < list->count && strcmp ( list->macs[i], mac ) != 0 )
		i++;
	if ( blocked && i == list->count && list->count < MAX_MACS )
		snprintf ( list->macs[list->count++], sizeof list->macs[0], "%s", mac );
	else if ( !blocked && i < list->count )
		memcpy ( list->macs[i], list->macs[--list->count], sizeof list->macs[0] );
}

void BlockClientInternet ( const char *mac, bool blocked )
{
	setBlocked ( &nat.blockedInternet, mac, blocked );
	logCall ( "BlockClientInternet %s %d", mac, blocked );
}

void BlockClientLocal ( const char *mac, bool blocked )
{
	setBlocked ( &nat.blockedLocal, mac, blocked );
	logCall ( "BlockClientLocal %s %d", mac, blocked );
}

void ClearBlockList ( void )
{
	nat.blockedInternet.count = nat.blockedLocal.count = 0;
	logCall ( "ClearBlockList" );
}

static FirewallEntry *findFirewallEntry ( const char *guid )
{
	for ( int i = 0; i < nat.firewallCount; i++ )
		if ( strncmp ( nat.firewall[i].guid, guid, GUID_LEN - 1 ) == 0 )
			return &nat.firewall[i];
	return NULL;
}

void AddFirewallEntry ( const char *guid, int32_t action )
{
	FirewallEntry *entry = findFirewallEntry ( guid );
	if ( !entry && nat.firewallCount < MAX_FIREWALL )
	{
		entry = &nat.firewall[nat.firewallCount++];
		memset ( entry, 0, sizeof *entry );
		strncpy ( entry->guid, guid, GUID_LEN - 1 );
	}
	if ( entry )
		entry->action = action;
	logCall ( "AddFirewallEntry %s %d", guid, action );
}

void AddFirewallProtocolRuleToEntry ( const char *guid, uint32_t proto )
{
	FirewallEntry *entry = findFirewallEntry ( guid );
	if ( entry && entry->protoCount < MAX_RULES )
		entry->protos[entry->protoCount++] = proto;
	logCall ( "AddFirewallProtocolRuleToEntry %s %u", guid, proto );
}

void AddFirewallPortRuleToEntry ( const char *guid, uint32_t port )
{
	FirewallEntry *entry = findFirewallEntry ( guid );
	if ( entry && entry->portCount < MAX_RULES )
		entry->ports[entry->portCount++] = port;
	logCall ( "AddFirewallPortRuleToEntry %s %u", guid, port );
}

void RemoveFirewallEntry ( const char *guid )
{
	FirewallEntry *entry = findFirewallEntry ( guid );
	if ( entry )
		*entry = nat.firewall[--nat.firewallCount];
	logCall ( "RemoveFirewallEntry %s", guid );
}

void FlushFirewall ( void )
{
	nat.firewallCount = 0;
	logCall ( "FlushFirewall" );
}

/* Stats */

static int64_t interfaceFigure ( const char *guid, size_t offset )
{
	Interface *item = findInterface ( guid );
	return item ? *(int64_t *)( (char *)item + offset ) : 0;
}

int64_t GetUtilizationIn ( const char *guid ) { return interfaceFigure ( guid, offsetof ( Interface, utilIn ) ); }
int64_t GetUtilizationOut ( const char *guid ) { return interfaceFigure ( guid, offsetof ( Interface, utilOut ) ); }
int64_t GetMaxThroughputIn ( const char *guid ) { return interfaceFigure ( guid, offsetof ( Interface, maxIn ) ); }
int64_t GetMaxThroughputOut ( const char *guid ) { return interfaceFigure ( guid, offsetof ( Interface, maxOut ) ); }

/* Tables */

static int copyTable ( const NatTable *table, NatTableEntry *out )
{
	memcpy ( out, table->entries, sizeof ( NatTableEntry ) * table->count );
	return table->count;
}

int GetNATTableTcpExt ( NatTableEntry *table ) { return copyTable ( &nat.tcp, table ); }
int GetNATTableIcmpExt ( NatTableEntry *table ) { return copyTable ( &nat.icmp, table ); }
int GetNATTableUdpExt ( NatTableEntry *table ) { return copyTable ( &nat.udp, table ); }
