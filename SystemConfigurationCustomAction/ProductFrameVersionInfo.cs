/*
 * Holds a fixed version string as a compile-time constant.
 */
namespace IxmeZo.ProductFrame
{
    using System;

    internal class ProductFrameVersionInfo
    {
        public const string Version = "2.2.0.219";
    }
}
