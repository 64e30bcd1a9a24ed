namespace IxmeZo.ProductFrame
{
    class ProductFrameVersionInfo
    {
        public const string Version = "2.2.0.219";
    }
}
