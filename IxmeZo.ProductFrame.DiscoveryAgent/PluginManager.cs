using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Management;
using System.Net.Sockets;
using System.Reflection;

using IxmeZo.ProductFrame.Utilities;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    /// <summary>
    /// Holds plugin instances created from the file names listed in the settings. The lists only
    /// grow, and each success or failure is logged.
    /// </summary>
    public class PluginManager
    {
        private List<INetworkConfigurationPlugin> m_NetworkConfigurationPlugins;
        private List<IDeviceIdentificationPlugin> m_DeviceIdentificationPlugins;
        private DiscoveryAgentEventLogger m_EventLogger;

        //---------------------------------------------------------------------
        public PluginManager()
        {
            m_EventLogger = new DiscoveryAgentEventLogger();

            m_NetworkConfigurationPlugins = new List<INetworkConfigurationPlugin>();
            m_DeviceIdentificationPlugins = new List<IDeviceIdentificationPlugin>();    
        }

        //---------------------------------------------------------------------
        // Load the optional plugins listed in the config settings file.
        public void DetectPlugins()
        {
            // Load the settings from the config settings file.
            IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings settings = new IxmeZo.ProductFrame.DiscoveryAgent.Properties.Settings(); 
  
            if (settings != null)
            {
                // One try covers both loaders, and device identification plugins load first. Each
                // loader catches the failure of one entry itself; an exception escaping a loader
                // still stops the rest of that list and, if it comes from the device loader, all
                // network configuration loading. Plugins already added are kept.
                try
                {
                    // Obtain the array of network configuration plugin class names.
                    string[] rgszNetworkConfigurationPlugins;
                    rgszNetworkConfigurationPlugins = StringCollectionToStringArray(settings.NetworkConfigurationPlugins);

                    // Obtain the array of device identification plugin class names.
                    string[] rgszDeviceIdentificationPlugins;
                    rgszDeviceIdentificationPlugins = StringCollectionToStringArray(settings.DeviceIdentificationPlugins);
     
                    // Load the specified plugins.
                    LoadDeviceIdentificationPlugins(rgszDeviceIdentificationPlugins);
                    LoadNetworkConfigurationPlugins(rgszNetworkConfigurationPlugins);
                }
                catch (Exception ex)
                {
                    m_EventLogger.LogError("Discovery Agent Plugin Manager:  Plugin load exception :" + ex.ToString());
                }
            }
        }

        //---------------------------------------------------------------------
        public INetworkConfigurationPlugin[] NetworkConfigurationPlugins
        {
            // ToArray hands out a new copy on each read, so callers cannot change the manager's
            // list. Each property access also costs a copy.
            get { return m_NetworkConfigurationPlugins.ToArray(); }
        }

        //---------------------------------------------------------------------
        public IDeviceIdentificationPlugin[] DeviceIdentificationPlugins
        {
            get { return m_DeviceIdentificationPlugins.ToArray(); }
        }

        //---------------------------------------------------------------------
        private string[] StringCollectionToStringArray(StringCollection stringCollection)
        {
            // A missing setting yields an empty array, and the loaders then return at once.
            string[] rgStrings = new string[0];

            if (stringCollection != null)
            {
                rgStrings = new string[stringCollection.Count];
                stringCollection.CopyTo(rgStrings, 0);
            }

            return rgStrings;
        }

        //---------------------------------------------------------------------
        // Load the device identification plug-ins.
        // The plugin types are resolved based on the parent interface of the
        // plugin class being loaded, then an instance is created.
        //---------------------------------------------------------------------
        private void LoadDeviceIdentificationPlugins(string[] listOfPlugins)
        {
            if (listOfPlugins.Length == 0) return;

            m_EventLogger.LogInfo("LoadDeviceIdentificationPlugins " + listOfPlugins.Length.ToString());

            // Names are resolved against the process's current directory, not the assembly's
            // folder. For example, a listed "X.dll" becomes "<current directory>\X.dll", so the
            // working directory at start-up decides where plugins are found.
            string pluginDirectory = Environment.CurrentDirectory;
            foreach (string pluginFileName in listOfPlugins)
            {
                // Empty entries are skipped, but duplicates are not, so a name listed twice yields
                // two instances.
                if (pluginFileName == string.Empty) continue;

                string fullPluginFileName = System.IO.Path.Combine(pluginDirectory, pluginFileName);
                Type pluginClassType = null;

                try
                {
                    // What is the type and interface of the pluging class?
                    ProductFramePluginType pType = PluginLoader.GetPluginType(fullPluginFileName, typeof(IDeviceIdentificationPlugin));
                    // A missing file, or one without a matching class, throws here and is logged
                    // below as a failed load of this entry; the next entry is still tried.
                    pluginClassType = pType.PluginType;

                    // A public parameterless constructor is required. Without one this is null, and
                    // the Invoke below throws, which is logged as a failed load.
                    ConstructorInfo constructorInfo = pluginClassType.GetConstructor(new Type[] { });

                    // Instantiate the plugin class. 
                    object pluginObject = constructorInfo.Invoke(new object[] { });
                    // A class that does not implement the interface fails this cast and is logged
                    // the same way.
                    IDeviceIdentificationPlugin newPlugin = (IDeviceIdentificationPlugin)pluginObject;
                    m_DeviceIdentificationPlugins.Add(newPlugin);


                    m_EventLogger.LogInfo("Discovery Agent Plugin Manager:  Loaded " + 
                        pType.PluginInterfaceName + " plugin class " + pluginClassType.ToString());
                }
                catch
                {
                    m_EventLogger.LogError("Discovery Agent Plugin Manager:  Failed to load " + typeof(IDeviceIdentificationPlugin).Name +
                        " plugin class " + (pluginClassType != null ? pluginClassType.ToString() : "from " + pluginFileName));
                }
            }
        }

        //---------------------------------------------------------------------
        // Load the network configuration plug-ins.
        // The plugin types are resolved based on the parent interface of the
        // plugin class being loaded, then an instance is created.
        //---------------------------------------------------------------------
        private void LoadNetworkConfigurationPlugins(string[] listOfPlugins)
        {
            if (listOfPlugins.Length == 0) return;

            m_EventLogger.LogInfo("LoadNetworkConfigurationPlugins " + listOfPlugins.Length.ToString());

            // Same directory, skip and constructor rules as the device identification loader.
            string pluginDirectory = Environment.CurrentDirectory;
            foreach (string pluginFileName in listOfPlugins)
            {
                if (pluginFileName == string.Empty) continue;

                string fullPluginFileName = System.IO.Path.Combine(pluginDirectory, pluginFileName);
                Type pluginClassType = null;

                try
                {
                    // What is the type and interface of the pluging class?
                    ProductFramePluginType pType = PluginLoader.GetPluginType(fullPluginFileName, typeof(INetworkConfigurationPlugin));
                    pluginClassType = pType.PluginType;

                    // Without a public parameterless constructor this is null, and the failure is
                    // caught and logged below.
                    ConstructorInfo constructorInfo = pluginClassType.GetConstructor(new Type[] { });

                    // Instantiate the plugin class. 
                    object pluginObject = constructorInfo.Invoke(new object[] { });
                    INetworkConfigurationPlugin newPlugin = (INetworkConfigurationPlugin)pluginObject;
                    m_NetworkConfigurationPlugins.Add(newPlugin);

                    m_EventLogger.LogInfo("Discovery Agent Plugin Manager:  Loaded " +
                        pType.PluginInterfaceName + " plugin class " + pluginClassType.ToString());
                }
                catch
                {
                    m_EventLogger.LogError("Discovery Agent Plugin Manager:  Failed to load " + typeof(INetworkConfigurationPlugin).Name +
                        " plugin class " + (pluginClassType != null ? pluginClassType.ToString() : "from " + pluginFileName));
                }
            }
        }

    }
}
