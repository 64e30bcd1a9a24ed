namespace IxmeZo.Utility.SANConfig.SANCfgMgr
{
	/// <summary>
	/// The system configuration manager a client asks for a known system's devices.
	/// </summary>
	public interface ISANCfgMgr
	{
		string GetConfiguration(string sanId);
	}
}

namespace IxmeZo.Utility.StorageUtility.StorageUtilSrvInterfaces
{
	/// <summary>
	/// The storage manager of a K2 node at /StorageMgr (TCP): its RAID controllers as XML, each a
	/// Controller element in the namespace x-schema:#Schema1 with an IPAddress attribute.
	/// </summary>
	public interface IStorageMgr
	{
		void Initialize();
		string PopulateStorageTree();
	}
}
