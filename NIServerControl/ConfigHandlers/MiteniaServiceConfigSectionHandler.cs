using System;
using System.Configuration;
using System.Net;

namespace NIServerControl.ConfigHandlers
{
    /// <summary>
    /// Config section read by IServerControl; the validators reject empty or punctuated addresses
    /// and ports outside 1 to 65535.
    /// </summary>
    public class MiteniaServiceConfigSectionHandler : ConfigurationSection
    {
        /// <summary>
        /// IP-Adresse des MiteniaServers.
        /// </summary>
        [StringValidator(InvalidCharacters = ",~!@#$%^&*()[]{}/;'\"|\\",
          MinLength = 1, MaxLength = 60)]
        [ConfigurationProperty("serverip",
                DefaultValue = "0.0.0.0", IsRequired = true)]
        public String ServerIP
        {
            get { return (String)this["serverip"]; }
        }

        IPAddress ipAddress;
        /// <summary>
        /// IP-Adresse des MiteniaServers als IPAddress-Objekt.
        /// </summary>
        public IPAddress IPAddress 
        {
            get
            {
                // The literal default means all interfaces, so no DNS lookup is done for it.
                if (!((String)this["serverip"]).Equals("0.0.0.0"))
                {
                    // Takes the first resolved address; a host name resolving to nothing throws
                    // IndexOutOfRangeException here, and the lookup repeats on every read.
                    ipAddress = Dns.GetHostAddresses((String)this["serverip"])[0];
                    return ipAddress;
                }
                else
                    return IPAddress.Any;
            }
        }

        /// <summary>
        /// Port auf das fuer Agents gelauscht werden soll.
        /// </summary>
        [ConfigurationProperty("serverport", DefaultValue = 19660, IsRequired = true)]
        [IntegerValidator(ExcludeRange = false, MaxValue = 65535, MinValue = 1)]
        public int ServerPort
        {
            get { return (int)this["serverport"]; }
        }

        /// <summary>
        /// Port auf das fuer Agents gelauscht werden soll.
        /// </summary>
        public int PortNumber
        {
            get { return (int)this["serverport"]; }
        }
    }
}
