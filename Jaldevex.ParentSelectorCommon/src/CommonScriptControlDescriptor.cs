namespace Jaldevex.ParentSelectorCommon
{
    using System.Web.UI;

    /// <summary>
    /// The common script control descriptor.
    /// </summary>
    public class CommonScriptControlDescriptor : ScriptControlDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonScriptControlDescriptor"/> class.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="elementId">
        /// The element id.
        /// </param>
        public CommonScriptControlDescriptor(string type, string elementId)
            : base(type, elementId)
        {
        }

        /// <summary>
        /// Equals script representation.
        /// </summary>
        /// <returns>
        /// Script repesentation.
        /// </returns>
        public new string GetScript()
        {
            // Hides the base GetScript with a public method so callers outside the control can
            // take the script text; this hides rather than overrides, so a call through a
            // ScriptControlDescriptor reference still gets the base behaviour.
            return base.GetScript();
        }
    }
}
