/*
 * Signature for a callback mapping an integer row to an icon index.
 */
namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
  public delegate int delegateGetIconIndexForRow(int row);
}
