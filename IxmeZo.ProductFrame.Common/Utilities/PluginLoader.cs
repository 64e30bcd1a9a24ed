using System;
using System.Reflection;
using IxmeZo.ProductFrame.Common;

namespace IxmeZo.ProductFrame.Utilities
{
    /// <summary>
    /// A plug-in class and the interface it was found for.
    /// </summary>
    public class ProductFramePluginType
    {
        private Type m_PluginType;
        private Type m_PluginInterface;

        public ProductFramePluginType(Type pluginType, Type pluginInterface)
        {
            m_PluginType = pluginType;
            m_PluginInterface = pluginInterface;
        }

        public Type PluginType
        {
            get { return m_PluginType; }
        }

        public string PluginInterfaceName
        {
            get { return m_PluginInterface.Name; }
        }
    }

    public static class PluginLoader
    {
        /// <summary>
        /// Loads the plug-in file and returns its class marked with ProductFramePluginAttribute
        /// for the interface, or null when it has none.
        /// </summary>
        public static ProductFramePluginType GetPluginType(string pluginFileName, Type pluginInterface)
        {
            Assembly assembly = Assembly.LoadFrom(pluginFileName);
            foreach (Type type in assembly.GetTypes())
            {
                foreach (ProductFramePluginAttribute attribute in type.GetCustomAttributes(typeof(ProductFramePluginAttribute), false))
                {
                    if (attribute.PluginInterface == pluginInterface)
                    {
                        return new ProductFramePluginType(type, pluginInterface);
                    }
                }
            }
            return null;
        }
    }
}
