using System;
using System.IO;

namespace MelbeBex.Common.Protocol
{
    /// <summary>
    /// Provides the definitions of the protocols: one text file a protocol, named by the protocol,
    /// in the Protocols folder beside the assembly.
    /// </summary>
    public class ProtocolProvider
    {
        private static readonly ProtocolProvider instance = new ProtocolProvider();

        private ProtocolProvider()
        {
        }

        /// <summary>
        /// Returns the one protocol provider.
        /// </summary>
        public static ProtocolProvider GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Returns the definition text of the protocol, or an empty string where there is none.
        /// </summary>
        /// <param name="protocol"></param>
        public string GetOBDProtocolData(string protocol)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Protocols", protocol);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
    }
}
