/*
 * Carries the host address that Connect dials and the values it writes into IS_ISI; every field is
 * readonly and set once, so changing a setting needs a new instance.
 */
using LFS_External.InSim.Flags;

namespace LFS_External.InSim
{
	/// <summary>
	/// Where the host listens and what IS_ISI tells it when InSimInterface connects.
	/// </summary>
	public class ConnectionSettings
	{
		public readonly string Host;
		public readonly ushort Port;
		public readonly ushort UDPPort;
		public readonly InSimFlags Flags;
		/// <summary>
		/// Sent as one byte, so only chars below 256 fit.
		/// </summary>
		public readonly char Prefix;
		public readonly ushort Interval;
		public readonly string AdminPass;
		public readonly string Name;

		public ConnectionSettings(string host, ushort port, ushort udpPort, InSimFlags flags, char prefix, ushort interval, string adminPass, string name)
		{
			Host = host;
			Port = port;
			UDPPort = udpPort;
			Flags = flags;
			Prefix = prefix;
			Interval = interval;
			AdminPass = adminPass;
			Name = name;
		}
	}
}
