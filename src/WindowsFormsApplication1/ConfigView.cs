using Telerik.WinControls.UI.Localization;
using WindowsFormsApplication1;

namespace ConfigView
{
    /// <summary>
    /// Translates the grid's own texts through the program's language resource.
    /// </summary>
    public class LanguageRadGridLocalizationProvider : RadGridLocalizationProvider
    {
        public override string GetLocalizedString(string id)
        {
            return MainForm.lang.GetString(id) ?? base.GetLocalizedString(id);
        }
    }

    namespace LogicalViewLogic
    {
        /// <summary>
        /// Kinds of LogicalView nodes; the value is stored in LogicalView.EntityType.
        /// </summary>
        public enum EntityType : byte { Reader = 1, Input = 2, Camera = 3 }
    }
}
