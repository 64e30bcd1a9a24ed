/*
 * Carries hostname, IP address and subnet mask strings plus four integers as public mutable
 * fields.
 */
namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
  public struct ToeInfoStruct
  {
    public string hostname;
    public string ipAddress;
    public string subnetMask;
    public int logicalId;
    public int subscribedBw;
    public int subscribableBw;
    public int subnetId;
  }
}
