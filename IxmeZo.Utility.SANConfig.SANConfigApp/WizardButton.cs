/*
 * Distinct bit flags for wizard buttons, so several can be combined with bitwise OR.
 */
using System;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
  [Flags]
  public enum WizardButton
  {
    Back              = 0x1,
    Next              = 0x2,
    Finish            = 0x4,
    DisabledFinish    = 0x8,
    Cancel            = 0x10
  }
}
