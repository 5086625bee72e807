// Stands in for the Telerik WinForms element, localization and sort-descriptor types used by LogicalGrid.cs.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public class RadElement { }

    public class RadElementTree
    {
        readonly UI.RadGridView grid;
        internal RadElementTree(UI.RadGridView grid) { this.grid = grid; }
        public Control Control => grid;
        public RadElement GetElementAtPoint(Point p) => grid.ElementAt(p);
    }
}

namespace Telerik.WinControls.Localization
{
    public static class LocalizationProvider<T> where T : class, new()
    {
        static T current;
        public static T CurrentProvider { get => current ?? (current = new T()); set => current = value; }
    }
}

namespace Telerik.WinControls.UI.Localization
{
    public class RadGridLocalizationProvider
    {
        /// <summary>
        /// Only NoDataText gets a text here, and any other id comes back unchanged, unlike
        /// Telerik's provider, which has texts for many grid strings.
        /// </summary>
        public virtual string GetLocalizedString(string id) => id == "NoDataText" ? "No data to display" : id;
    }
}

namespace Telerik.WinControls.Data
{
    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class SortDescriptorCollection : ObservableCollection<SortDescriptor> { }
}
