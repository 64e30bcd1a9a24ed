using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
	/// <summary>
	/// Base for SAN tree nodes. Subclasses override Commands and GetConfigurationPage to add
	/// behaviour.
	/// </summary>
	public abstract class SANTreeNodeBase : TreeNode
	{
        public SANTreeNodeBase() {}

        public virtual SANConfigApp.CommandsList Commands
        {
            // A new list on every get, so adding to the returned list changes nothing.
            get {
                //This is default empty for NodeTypes that don't allow commands
                return new SANConfigApp.CommandsList(); 
            }
        }

        public virtual Form GetConfigurationPage()
        {
            return new WizardPageHost(false);
        }

    }
}
