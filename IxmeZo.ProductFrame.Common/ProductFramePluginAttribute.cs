using System;

namespace IxmeZo.ProductFrame.Common
{
    /// <summary>
    /// Marks the class of a plug-in assembly that implements the given plug-in interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ProductFramePluginAttribute : Attribute
    {
        private Type m_PluginInterface;

        public ProductFramePluginAttribute(Type pluginInterface)
        {
            m_PluginInterface = pluginInterface;
        }

        public Type PluginInterface
        {
            get { return m_PluginInterface; }
        }
    }
}
