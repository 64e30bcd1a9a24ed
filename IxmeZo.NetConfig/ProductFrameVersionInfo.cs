/*
 * Holds the product version string as one compile-time constant.
 */
using System;

namespace IxmeZo.ProductFrame
{
	class ProductFrameVersionInfo
	{
        public const string Version            = "2.2.0.219";
	}
	
}
