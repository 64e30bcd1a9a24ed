/*
 * Pairs a parameterless callback with the text and image index that a menu or toolbar shows for
 * it. The callback and display name are fixed at construction, and the rest can be set later.
 */
using System.Windows.Forms;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    public class SANTreeNodeCommand
    {
        public delegate void CommandMethodDelegate();
        private CommandMethodDelegate m_Method;
        private string m_DisplayName;
        private int m_ImgIndex;
        private string m_BtnText;

        public SANTreeNodeCommand(CommandMethodDelegate method, string displayName)
        {
            m_Method = method;
            m_DisplayName = displayName;
            // The defaults of -1 and an empty string stay until a caller assigns ImageIndex or
            // ToolBarBtnText.
            m_ImgIndex = -1;
            m_BtnText = "";
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
        }

        public int ImageIndex
        {
            get { return m_ImgIndex; }
            set { m_ImgIndex = value; }
        }

        public string ToolBarBtnText
        {
            get { return m_BtnText; }
            set { m_BtnText = value; }
        }

        public CommandMethodDelegate Method
        {
            get { return m_Method; }
        }
    }
}
