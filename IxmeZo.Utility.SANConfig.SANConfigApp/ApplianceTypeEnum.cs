/*
 * Three appliance kinds, implicitly numbered 0, 1 and 2 in order.
 */
namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
  public enum ApplianceTypeEnum:int
  {
    K2ASI,
    K2Scan,
    K2Coder
  }
}
