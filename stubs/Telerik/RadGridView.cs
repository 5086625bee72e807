// Stands in for the Telerik WinForms RadGridView with its template, view elements, navigator, behaviour and
// current-row event (Telerik.WinControls.UI) used by LogicalGrid.cs; an inner DataGridView shows the rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Data;
using Telerik.WinControls.Localization;
using Telerik.WinControls.UI.Localization;

namespace Telerik.WinControls.UI
{
    public enum GridViewAutoSizeColumnsMode { None, Fill }

    public enum GridUINotifyAction { DataChanged }

    public class CurrentRowChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments carry only the new current row, whereas Telerik's also carry the previous
        /// row.
        /// </summary>
        public CurrentRowChangedEventArgs(GridViewRowInfo currentRow) { CurrentRow = currentRow; }
        public GridViewRowInfo CurrentRow { get; }
    }

    public delegate void CurrentRowChangedEventHandler(object sender, CurrentRowChangedEventArgs e);

    public class GridViewTemplate
    {
        readonly DataGridView view;
        internal GridViewTemplate(DataGridView view) { this.view = view; }

        public bool EnableSorting { get; set; } = true;
        /// <summary>
        /// This is stored but never read here, whereas in Telerik it lets users drag rows to
        /// reorder them.
        /// </summary>
        public bool AllowRowReorder { get; set; }
        public SortDescriptorCollection SortDescriptors { get; } = new SortDescriptorCollection();

        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get => view.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill ? GridViewAutoSizeColumnsMode.Fill : GridViewAutoSizeColumnsMode.None;
            set => view.AutoSizeColumnsMode = value == GridViewAutoSizeColumnsMode.Fill ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
        }
    }

    public class GridCellElement : RadElement
    {
        internal GridCellElement(GridViewRowInfo row) { RowInfo = row; }
        public GridViewRowInfo RowInfo { get; }
    }

    public class GridRowHeaderCellElement : GridCellElement
    {
        internal GridRowHeaderCellElement(GridViewRowInfo row) : base(row) { }
    }

    public class GridTableElement : RadElement
    {
        readonly DataGridView view;
        internal GridTableElement(DataGridView view) { this.view = view; }

        public int RowHeight
        {
            get => view.RowTemplate.Height;
            set
            {
                view.RowTemplate.Height = value;
                foreach (DataGridViewRow row in view.Rows) row.Height = value;
            }
        }

        /// <summary>
        /// The action argument is ignored, and the inner grid is only repainted.
        /// </summary>
        public void Update(GridUINotifyAction action) => view.Invalidate();

        public void ScrollToRow(GridViewRowInfo row)
        {
            if (row.Row?.DataGridView != view) return;
            int index = row.Row.Index, top = view.FirstDisplayedScrollingRowIndex, first = index;
            int room = view.ClientSize.Height - (view.ColumnHeadersVisible ? view.ColumnHeadersHeight : 0) - row.Row.Height;
            while (first > 0 && (room -= view.Rows[first - 1].Height) >= 0) first--;
            top = index < top ? index : Math.Max(top, first);
            if (top != view.FirstDisplayedScrollingRowIndex) view.FirstDisplayedScrollingRowIndex = top;
        }
    }

    public class GridViewElement : RadElement
    {
        readonly RadGridView grid;
        internal GridViewElement(RadGridView grid) { this.grid = grid; }

        public bool IsInEditMode => grid.View.IsCurrentCellInEditMode;
        public GridCellElement CurrentCell => grid.CellElement(grid.View.CurrentCell);
        public RadElementTree ElementTree => grid.ElementTree;
    }

    public class GridNavigator
    {
        readonly RadGridView grid;
        internal GridNavigator(RadGridView grid) { this.grid = grid; }

        public bool SelectLastRow()
        {
            var rows = grid.View.Rows;
            if (rows.Count == 0) return false;
            grid.MakeCurrent((GridViewRowInfo)rows[rows.Count - 1].Tag);
            return true;
        }
    }

    public class BaseGridBehavior
    {
        public RadGridView GridControl { get; internal set; }
        public GridViewElement GridViewElement => GridControl?.ViewElement;
        /// <summary>
        /// The base behaviour handles no mouse input and returns false, unlike Telerik's, which
        /// handles clicks and selection itself; here RadGridView's own MouseDown handler makes a
        /// row current on a left click on its header.
        /// </summary>
        public virtual bool OnMouseDown(MouseEventArgs e) => false;
        public virtual bool OnMouseMove(MouseEventArgs e) => false;
    }

    public class RadGridView : Control
    {
        /// <summary>
        /// The inner grid starts read-only, so ReadOnly reads true until it is set, whereas
        /// Telerik's RadGridView starts editable.
        /// </summary>
        internal readonly DataGridView View = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            BackgroundColor = SystemColors.Window
        };
        static readonly Bitmap NoImage = new Bitmap(1, 1);
        BaseGridBehavior behavior;
        GridViewRowInfo reported;
        bool quiet;

        public RadGridView()
        {
            MasterView = new GridViewInfo(this);
            MasterTemplate = new GridViewTemplate(View);
            Columns = new GridViewColumnCollection(this);
            Rows = new GridViewRowCollection(this);
            TableElement = new GridTableElement(View);
            GridNavigator = new GridNavigator(this);
            ElementTree = new RadElementTree(this);
            ViewElement = new GridViewElement(this);
            Controls.Add(View);
            MasterTemplate.SortDescriptors.CollectionChanged += (s, e) => Resort();
            View.CurrentCellChanged += (s, e) => ReportCurrent();
            View.MouseDown += (s, e) =>
            {
                var hit = View.HitTest(e.X, e.Y);
                if (hit.Type == DataGridViewHitTestType.RowHeader && hit.RowIndex >= 0 && e.Button == MouseButtons.Left && ModifierKeys == Keys.None)
                    MakeCurrent((GridViewRowInfo)View.Rows[hit.RowIndex].Tag);
                GridBehavior?.OnMouseDown(ToGrid(e));
            };
            View.MouseMove += (s, e) => GridBehavior?.OnMouseMove(ToGrid(e));
            View.ColumnHeaderMouseClick += SortByHeader;
            View.Paint += PaintNoData;
            View.CellFormatting += (s, e) =>
            {
                if (e.Value == null && View.Columns[e.ColumnIndex] is DataGridViewImageColumn) { e.Value = NoImage; e.FormattingApplied = true; }
            };
        }

        public GridViewInfo MasterView { get; }
        public GridViewTemplate MasterTemplate { get; }
        public GridViewColumnCollection Columns { get; }
        public GridViewRowCollection Rows { get; }
        public int RowCount => Rows.Count;
        public GridTableElement TableElement { get; }
        public RadElement CurrentView => TableElement;
        public GridNavigator GridNavigator { get; }
        public RadElementTree ElementTree { get; }
        internal GridViewElement ViewElement { get; }
        public GridViewRowInfo CurrentRow => View.CurrentRow?.Tag as GridViewRowInfo;
        public bool ReadOnly { get => View.ReadOnly; set => View.ReadOnly = value; }
        public bool MultiSelect { get => View.MultiSelect; set => View.MultiSelect = value; }
        public BaseGridBehavior GridBehavior { get => behavior; set { behavior = value; if (value != null) value.GridControl = this; } }
        public event CurrentRowChangedEventHandler CurrentRowChanged;

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            View.Font = View.DefaultCellStyle.Font = View.ColumnHeadersDefaultCellStyle.Font = View.RowHeadersDefaultCellStyle.Font = Font;
        }

        MouseEventArgs ToGrid(MouseEventArgs e) => new MouseEventArgs(e.Button, e.Clicks, e.X + View.Left, e.Y + View.Top, e.Delta);

        void ReportCurrent()
        {
            var row = CurrentRow;
            if (quiet || row == reported) return;
            reported = row;
            if (row?.Row != null) row.Row.Selected = true;
            CurrentRowChanged?.Invoke(this, new CurrentRowChangedEventArgs(row));
        }

        internal void MakeCurrent(GridViewRowInfo row)
        {
            var shown = row?.Row;
            int column = View.CurrentCell?.ColumnIndex ?? Columns.List.FindIndex(c => c.IsVisible);
            View.CurrentCell = shown == null || column < 0 ? null : shown.Cells[column];
            View.ClearSelection();
            if (shown != null) shown.Selected = true;
        }

        internal void AddColumn(GridViewDataColumn column)
        {
            column.Shown = column.Create();
            column.Shown.Name = column.Name;
            column.Shown.SortMode = DataGridViewColumnSortMode.Programmatic;
            column.Sync();
            View.Columns.Add(column.Shown);
        }

        int Compare(GridViewRowInfo a, GridViewRowInfo b)
        {
            foreach (var d in MasterTemplate.SortDescriptors)
            {
                var column = Columns.Find(d.PropertyName);
                int r = column == null ? 0 : Comparer.Default.Compare(a.Cells.ValueOf(column), b.Cells.ValueOf(column));
                if (r != 0) return d.Direction == ListSortDirection.Ascending ? r : -r;
            }
            return 0;
        }

        DataGridViewRow Shown(GridViewRowInfo row)
        {
            row.Row = new DataGridViewRow { Tag = row, Height = View.RowTemplate.Height };
            row.Row.CreateCells(View, Columns.List.Select(row.Cells.ValueOf).ToArray());
            return row.Row;
        }

        internal void ShowRow(GridViewRowInfo row)
        {
            int i = View.Rows.Count;
            while (i > 0 && Compare(row, (GridViewRowInfo)View.Rows[i - 1].Tag) < 0) i--;
            View.Rows.Insert(i, Shown(row));
            if (row.PendingCurrent) MakeCurrent(row);
            row.PendingCurrent = false;
            ReportCurrent();
        }

        internal void ClearRows()
        {
            View.Rows.Clear();
            ReportCurrent();
        }

        internal void OnValueChanged(GridViewRowInfo row, GridViewCellInfo cell)
        {
            if (row.Row == null) return;
            row.Row.Cells[cell.Column.Shown.Index].Value = cell.Value;
            if (MasterTemplate.SortDescriptors.Any(d => Columns.Find(d.PropertyName) == cell.Column)) Resort();
        }

        void Resort()
        {
            var current = CurrentRow;
            quiet = true;
            View.Rows.Clear();
            View.Rows.AddRange(Rows.List.OrderBy(r => r, Comparer<GridViewRowInfo>.Create(Compare)).Select(Shown).ToArray());
            if (current != null) MakeCurrent(current);
            quiet = false;
            ReportCurrent();
            foreach (var column in Columns.List)
            {
                var d = MasterTemplate.SortDescriptors.FirstOrDefault(x => Columns.Find(x.PropertyName) == column);
                column.Shown.HeaderCell.SortGlyphDirection = d == null ? SortOrder.None : d.Direction == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            }
        }

        void SortByHeader(object sender, DataGridViewCellMouseEventArgs e)
        {
            var column = Columns.List[e.ColumnIndex];
            if (!MasterTemplate.EnableSorting || column is GridViewImageColumn || e.Button != MouseButtons.Left) return;
            var old = MasterTemplate.SortDescriptors.FirstOrDefault(x => Columns.Find(x.PropertyName) == column);
            var direction = old?.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            MasterTemplate.SortDescriptors.Clear();
            MasterTemplate.SortDescriptors.Add(new SortDescriptor { PropertyName = column.Name, Direction = direction });
        }

        internal GridCellElement CellElement(DataGridViewCell cell) => cell == null ? null : ((GridViewRowInfo)cell.OwningRow.Tag).Cells[cell.OwningColumn.Name].Element;

        internal RadElement ElementAt(Point p)
        {
            var hit = View.HitTest(p.X - View.Left, p.Y - View.Top);
            if (hit.RowIndex < 0) return null;
            if (hit.Type == DataGridViewHitTestType.RowHeader) return ((GridViewRowInfo)View.Rows[hit.RowIndex].Tag).Header;
            return hit.Type == DataGridViewHitTestType.Cell ? CellElement(View[hit.ColumnIndex, hit.RowIndex]) : null;
        }

        void PaintNoData(object sender, PaintEventArgs e)
        {
            if (View.Rows.Count > 0) return;
            int top = View.ColumnHeadersVisible ? View.ColumnHeadersHeight : 0;
            string text = LocalizationProvider<RadGridLocalizationProvider>.CurrentProvider.GetLocalizedString("NoDataText");
            TextRenderer.DrawText(e.Graphics, text, View.Font, new Rectangle(0, top, View.Width, View.Height - top), View.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
