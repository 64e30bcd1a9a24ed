/*
 * Bundles a network device and a configuration plugin into one mutable value type.
 */
using IxmeZo.ProductFrame;
using IxmeZo.ProductFrame.DiscoveryAgent;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    public struct PluginDeviceInfo
    {
        public PnPNetworkDevice Device;
        public INetworkConfigurationPlugin Plugin;
        /// <summary>
        /// Stores both arguments as given, without null checks.
        /// </summary>
        public PluginDeviceInfo(PnPNetworkDevice device, INetworkConfigurationPlugin plugin)
        {
            Device = device;
            Plugin = plugin;
        }  
    }
  }
