/*
 * Holds the product's version number as a single string constant.
 */
namespace IxmeZo.ProductFrame {
    class ProductFrameVersionInfo {
        /// <summary>
        /// Const values are compiled into referencing code, so rebuild those assemblies after
        /// changing this.
        /// </summary>
        public const string Version = "2.2.0.219";
    }
}
