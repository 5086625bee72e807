// Stands in for the Telerik WinForms grid's rows, cells and columns (Telerik.WinControls.UI) used by LogicalGrid.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class GridViewInfo
    {
        internal readonly RadGridView Grid;
        internal GridViewInfo(RadGridView grid) { Grid = grid; }
    }

    public class GridViewCellInfo
    {
        readonly GridViewRowInfo row;
        internal readonly GridViewDataColumn Column;
        object value;
        GridCellElement element;
        internal GridViewCellInfo(GridViewRowInfo row, GridViewDataColumn column) { this.row = row; Column = column; }
        public object Value { get => value; set { this.value = value; row.View.Grid.OnValueChanged(row, this); } }
        internal GridCellElement Element => element ?? (element = new GridCellElement(row));
    }

    public class GridViewCellInfoCollection
    {
        readonly GridViewRowInfo row;
        readonly Dictionary<GridViewDataColumn, GridViewCellInfo> cells = new Dictionary<GridViewDataColumn, GridViewCellInfo>();
        internal GridViewCellInfoCollection(GridViewRowInfo row) { this.row = row; }

        public GridViewCellInfo this[string name]
        {
            get
            {
                var column = row.View.Grid.Columns.Find(name);
                if (column == null) return null;
                if (!cells.TryGetValue(column, out var cell)) cells[column] = cell = new GridViewCellInfo(row, column);
                return cell;
            }
        }

        internal object ValueOf(GridViewDataColumn column) => cells.TryGetValue(column, out var cell) ? cell.Value : null;
    }

    public class GridViewRowInfo
    {
        internal readonly GridViewInfo View;
        internal DataGridViewRow Row;
        internal bool PendingCurrent;
        GridRowHeaderCellElement header;

        protected GridViewRowInfo(GridViewInfo view) { View = view; Cells = new GridViewCellInfoCollection(this); }

        public GridViewCellInfoCollection Cells { get; }
        public bool IsSelected => Row != null && Row.Selected;

        public bool IsCurrent
        {
            get => Row != null && View.Grid.CurrentRow == this;
            set
            {
                if (Row == null) PendingCurrent = value;
                else if (value) View.Grid.MakeCurrent(this);
                else if (IsCurrent) View.Grid.MakeCurrent(null);
            }
        }

        internal GridRowHeaderCellElement Header => header ?? (header = new GridRowHeaderCellElement(this));
    }

    public class GridViewDataRowInfo : GridViewRowInfo
    {
        public GridViewDataRowInfo(GridViewInfo view) : base(view) { }
    }

    public class GridViewRowCollection : IEnumerable<GridViewRowInfo>
    {
        readonly RadGridView grid;
        internal readonly List<GridViewRowInfo> List = new List<GridViewRowInfo>();
        internal GridViewRowCollection(RadGridView grid) { this.grid = grid; }

        public int Count => List.Count;
        public GridViewRowInfo this[int index] => List[index];

        public void Add(GridViewRowInfo row)
        {
            List.Add(row);
            grid.ShowRow(row);
        }

        public void Clear()
        {
            foreach (var row in List) row.Row = null;
            List.Clear();
            grid.ClearRows();
        }

        public IEnumerator<GridViewRowInfo> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class GridViewDataColumn
    {
        string header;
        int width = 100;
        bool visible = true;
        internal DataGridViewColumn Shown;

        /// <summary>
        /// fieldName is ignored and not stored, whereas Telerik keeps it as the column's FieldName
        /// for data binding.
        /// </summary>
        protected GridViewDataColumn(string name, string fieldName) { Name = name; header = name; }

        public string Name { get; }
        public string HeaderText { get => header; set { header = value; Sync(); } }
        public int Width { get => width; set { width = value; Sync(); } }
        public bool IsVisible { get => visible; set { visible = value; Sync(); } }

        internal virtual DataGridViewColumn Create() => new DataGridViewTextBoxColumn();

        internal void Sync()
        {
            if (Shown == null) return;
            Shown.HeaderText = header;
            Shown.FillWeight = Math.Max(width, 1);
            Shown.Width = width;
            Shown.Visible = visible;
        }
    }

    public class GridViewTextBoxColumn : GridViewDataColumn
    {
        public GridViewTextBoxColumn(string name, string fieldName) : base(name, fieldName) { }
    }

    public class GridViewDecimalColumn : GridViewDataColumn
    {
        public GridViewDecimalColumn(string name, string fieldName) : base(name, fieldName) { }
        /// <summary>
        /// This only right-aligns a plain text column, whereas Telerik's decimal column edits
        /// values with a spin editor.
        /// </summary>
        internal override DataGridViewColumn Create() => new DataGridViewTextBoxColumn { DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleRight } };
    }

    public class GridViewDateTimeColumn : GridViewDataColumn
    {
        /// <summary>
        /// This is a plain text column with no date editor, unlike Telerik's, which edits values
        /// with a date-time picker.
        /// </summary>
        public GridViewDateTimeColumn(string name, string fieldName) : base(name, fieldName) { }
    }

    public class GridViewImageColumn : GridViewDataColumn
    {
        public GridViewImageColumn(string name, string fieldName) : base(name, fieldName) { }
        internal override DataGridViewColumn Create() => new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Zoom };
    }

    public class GridViewColumnCollection
    {
        readonly RadGridView grid;
        internal readonly List<GridViewDataColumn> List = new List<GridViewDataColumn>();
        internal GridViewColumnCollection(RadGridView grid) { this.grid = grid; }

        public void Add(GridViewDataColumn column)
        {
            List.Add(column);
            grid.AddColumn(column);
        }

        internal GridViewDataColumn Find(string name) => List.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
