namespace IxmeZo.ProductFrame.PropertySets
{
    /// <summary>
    /// Plugin must be implemented when the Plugin implements an editor of property sets.
    /// </summary>
	public interface IPropertySetEditorPlugin
	{
        PropertySetDefinition GetPropertySetDefinition();
        /// <summary>
        /// Receives the host names that the editor's values will apply to.
        /// </summary>
        void Initialize(string[] hostNames);
        void EnableControls(bool bEnable);
        /// <summary>
        /// Loads the given values into the editor.
        /// </summary>
        void SetProperties(PropertySetValueCollection propertySetValues);
        PropertySetValueCollection GetProperties();
	}
}
