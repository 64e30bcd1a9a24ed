using System;
using System.Collections;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// The SANTreeNodeCommands a tree node offers, in menu order.
    /// </summary>
    public class CommandsList : CollectionBase
    {
        public void Add(SANTreeNodeCommand command)
        {
            List.Add(command);
        }
    }

    /// <summary>
    /// Lets a menu item's Click run a command's parameterless method.
    /// </summary>
    public class CommandEventHandlerAdapter
    {
        private SANTreeNodeCommand command;

        public CommandEventHandlerAdapter(SANTreeNodeCommand command)
        {
            this.command = command;
        }

        public void AdapterMethod(object sender, EventArgs e)
        {
            command.Method();
        }
    }
}
