using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Unterscheidung der Proxy-Servereinstellungen für Http-Requests
    /// </summary>
    public enum ProxyServerType
    {
        /// <summary>
        /// Kein Proxyserver
        /// </summary>
        NoProxyServer,
        /// <summary>
        /// Proxyserver Konfiguration durch Internet Explorer
        /// </summary>
        IEProxySettings,
        /// <summary>
        /// Anpassung von eigenen Proxysettings
        /// </summary>
        CustomProxySettings
    }
}
