/*
 * Declares one internal class that holds a fixed version string.
 */
namespace IxmeZo.ProductFrame
{
    class ProductFrameVersionInfo
    {
        /// <summary>
        /// As a const, this value is compiled into code that uses it, so that code must be rebuilt
        /// when it changes.
        /// </summary>
        public const string Version = "2.2.0.219";
    }
}
