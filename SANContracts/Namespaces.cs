// Namespaces that SANConfigApp imports for types it no longer uses; each holds one empty marker so
// the imports resolve.
namespace IxmeZo.Utility.NetworkUtil { internal static class Namespace { } }
namespace IxmeZo.Utility.NetUty { internal static class Namespace { } }
namespace IxmeZo.Utility.SANConfig.KasaAppProxy { internal static class Namespace { } }
namespace IxmeZo.Utility.SANConfig.SANGeneralTab { internal static class Namespace { } }
