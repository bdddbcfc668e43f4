/*
 * Pairs one UDP endpoint with one UdpClient in a single object.
 */
using System.Net;
using System.Net.Sockets;

namespace LFS
{
	public class UdpState
	{
		public IPEndPoint e;
		public UdpClient u;
	}
}
