// Stand-in for XML-RPC.NET (CookComputing.XmlRpc), which no package registry serves here.
// The plugin code names only its namespace, so this declares that namespace and nothing else.
namespace CookComputing.XmlRpc
{
}
