using System;

namespace IxmeZo.ProductFrame
{
	/// <summary>
	/// Holds the plugin's version string as a compile-time constant.
	/// </summary>
	internal class ProductFrameVersionInfo
	{
		public const string Version = "2.2.0.219";
	}
}
