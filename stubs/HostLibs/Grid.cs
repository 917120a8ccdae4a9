// Stand-in for the host's grid control library (IXRIRIO.MSGrid): a row/cell model shown in a WinForms DataGridView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IXRIRIO.MSGrid
{
    /// <summary>List that reports every change (add, remove, replace, clear).</summary>
    public partial class CNotifyList<T> : Collection<T>
    {
        public event EventHandler Changed;
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public partial class CMSGridState { }

    public partial class CGridColumnHeader
    {
        public string text { get; set; } = "";
        public int width { get; set; } = 100;
        public int minWidth { get; set; } = 20;
    }

    public partial class CComboBoxItem
    {
        public CComboBoxItem(string text, int imageIndex, object tag)
        {
            this.text = text;
            this.tag = tag;
        }
        public string text { get; }
        public object tag { get; }
        public override string ToString() => text ?? "";
    }

    public partial class CGridRow
    {
        internal CMSGrid Owner;
        public CGridRow(string text)
        {
            this.text = text ?? "";
            cells.Changed += (s, e) => Owner?.Rebuild();
        }
        internal string text;
        public CNotifyList<CGridCell> cells { get; } = new CNotifyList<CGridCell>();
        public bool selectable { get; set; } = true;
    }

    public partial class CGridCell
    {
        internal CMSGrid Owner;
        internal DataGridViewCell ViewCell;
        public object tag { get; set; }
        public Color backColor { get; set; } = Color.Empty;
        public bool readOnly { get; set; } = true;
        public bool selectable { get; set; } = true;
        public bool enabled { get; set; } = true;
    }

    public partial class CGridTextCell : CGridCell
    {
        private string m_value = "";
        public string Value
        {
            get => m_value;
            set { m_value = value ?? ""; Owner?.ShowValue(this); }
        }
    }

    public partial class CGridComboBoxCell : CGridTextCell
    {
        internal readonly List<CComboBoxItem> Items = new List<CComboBoxItem>();
        public CGridComboBoxCell() { readOnly = false; }
        public CGridComboBoxCell(string strSel, List<string> strList) : this()
        {
            MsGridUtils.SetComboBoxItems(this, strList);
            Value = strSel;
        }
        /// <summary>true: only the texts of the list can be chosen (the cell's menu never offers anything else).</summary>
        public bool listComboBox { get; set; }
    }

    /// <summary>Grid control: header column with the row texts, value columns from columnHeaders.</summary>
    public partial class CMSGrid : DataGridView
    {
        private CNotifyList<CGridColumnHeader> m_columnHeaders;
        private CNotifyList<CGridRow> m_rows;
        private bool m_bShowing;
        private Color m_rowBackColor = Color.White;
        private Color m_alternateRowBackColor = Color.White;
        private TextFormatFlags m_textFormatFlags = TextFormatFlags.Default;
        private ToolTip m_toolTip;
        private string m_toolTipText = "";
        internal bool Alternating = true;
        internal Color? DummyColumnColor;
        internal bool ExtendLast;

        public event CancelEventHandler endCellEdit;
        public event CancelEventHandler cellValueChanged;

        public CMSGrid()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            AllowUserToOrderColumns = false;
            SelectionMode = DataGridViewSelectionMode.CellSelect;
            EditMode = DataGridViewEditMode.EditOnEnter;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.EnableResizing;
            columnHeaders = new CNotifyList<CGridColumnHeader>();
            rows = new CNotifyList<CGridRow>();
            CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (IsCurrentCellDirty && CurrentCell is DataGridViewComboBoxCell)
                    CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            CellValueChanged += OnViewValueChanged;
            DataError += (s, e) => e.ThrowException = false;
            // A double-click on a cell being edited is a double-click on the grid.
            EditingControlShowing += (s, e) => { e.Control.MouseDoubleClick -= OnEditDoubleClick; e.Control.MouseDoubleClick += OnEditDoubleClick; };
            // Mono's combo editing loses the value: a click on an editable combo cell shows its list as a menu.
            CellClick += OnComboCellClick;
        }

        private void OnComboCellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (!(ModelCell(e.RowIndex, e.ColumnIndex) is CGridComboBoxCell combo) || !IsEditable(combo, ModelRow(e.RowIndex))) return;
            var menu = new ContextMenuStrip();
            foreach (CComboBoxItem item in combo.Items)
            {
                string strText = item.text ?? "";
                menu.Items.Add(strText, null, (s, a) => Rows[e.RowIndex].Cells[e.ColumnIndex].Value = strText);
            }
            Rectangle rect = GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            menu.Show(this, rect.Left, rect.Bottom);
        }

        private void OnEditDoubleClick(object sender, MouseEventArgs e)
        {
            Point pt = PointToClient(((Control)sender).PointToScreen(e.Location));
            OnDoubleClick(EventArgs.Empty);
            OnMouseDoubleClick(new MouseEventArgs(e.Button, e.Clicks, pt.X, pt.Y, e.Delta));
        }

        public CNotifyList<CGridColumnHeader> columnHeaders
        {
            get => m_columnHeaders;
            set
            {
                if (m_columnHeaders != null) m_columnHeaders.Changed -= OnModelChanged;
                m_columnHeaders = value ?? new CNotifyList<CGridColumnHeader>();
                m_columnHeaders.Changed += OnModelChanged;
                Rebuild();
            }
        }

        public CNotifyList<CGridRow> rows
        {
            get => m_rows;
            set
            {
                if (m_rows != null) m_rows.Changed -= OnModelChanged;
                m_rows = value ?? new CNotifyList<CGridRow>();
                m_rows.Changed += OnModelChanged;
                Rebuild();
            }
        }

        // Set by the designer code only; nothing reads them back.
        public CMSGridState gridState { get; set; }
        public CGridRow selectedRow { get; set; }
        public int selectedRowIndex { get; set; }
        public CNotifyList<int> selectedRowIndexes { get; set; }
        public CNotifyList<CGridRow> selectedRows { get; set; }

        public override string Text
        {
            get => base.Text;
            set { base.Text = value; TopLeftHeaderCell.Value = value; }
        }

        public Color rowBackColor { get => m_rowBackColor; set { m_rowBackColor = value; Rebuild(); } }
        public Color alternateRowBackColor { get => m_alternateRowBackColor; set { m_alternateRowBackColor = value; Rebuild(); } }
        public Color highlightColor { get => DefaultCellStyle.SelectionBackColor; set => DefaultCellStyle.SelectionBackColor = value; }
        public Color highlightTextColor { get => DefaultCellStyle.SelectionForeColor; set => DefaultCellStyle.SelectionForeColor = value; }
        public bool drawBorder { get => BorderStyle != BorderStyle.None; set => BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
        public bool multiselect { get => MultiSelect; set => MultiSelect = value; }
        public int rowHeadersWidth { get => RowHeadersWidth; set => RowHeadersWidth = Math.Max(4, value); }
        public int columnHeaderHeight { get => ColumnHeadersHeight; set => ColumnHeadersHeight = Math.Max(4, value); }
        public int rowHeight { get => RowTemplate.Height; set { RowTemplate.Height = Math.Max(4, value); Rebuild(); } }

        public TextFormatFlags textFormatFlags
        {
            get => m_textFormatFlags;
            set
            {
                m_textFormatFlags = value;
                DefaultCellStyle.Alignment =
                    (value & TextFormatFlags.HorizontalCenter) != 0 ? DataGridViewContentAlignment.MiddleCenter :
                    (value & TextFormatFlags.Right) != 0 ? DataGridViewContentAlignment.MiddleRight :
                    DataGridViewContentAlignment.MiddleLeft;
            }
        }

        public ToolTip toolTip { get => m_toolTip; set { m_toolTip = value; m_toolTip?.SetToolTip(this, m_toolTipText); } }
        public string toolTipText { get => m_toolTipText; set { m_toolTipText = value ?? ""; m_toolTip?.SetToolTip(this, m_toolTipText); } }

        /// <summary>Column and row of the current cell (-1, -1 when none).</summary>
        public Point focusedCellPosition
        {
            get => CurrentCell == null ? new Point(-1, -1) : new Point(CurrentCell.ColumnIndex, CurrentCell.RowIndex);
            set
            {
                if (value.Y >= 0 && value.Y < Rows.Count && value.X >= 0 && value.X < Columns.Count) CurrentCell = Rows[value.Y].Cells[value.X];
                else if (Rows.Count == 0 || value.X < 0 || value.Y < 0) ClearSelection();
            }
        }

        /// <summary>Widens each column to its content, at least to the header's minWidth.</summary>
        public void optimizeColumnWidths()
        {
            for (int i = 0; i < m_columnHeaders.Count && i < Columns.Count; i++)
            {
                CGridColumnHeader h = m_columnHeaders[i];
                int preferred = Columns[i].GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, true);
                h.width = Math.Max(h.minWidth, preferred);
                Columns[i].MinimumWidth = Math.Max(2, h.minWidth);
                Columns[i].Width = h.width;
            }
        }

        /// <summary>Adds an empty filler column in the given colour after the value columns.</summary>
        public void addDummyColumn(Color color)
        {
            DummyColumnColor = color;
            Rebuild();
        }

        /// <summary>Lets the last column take the remaining width.</summary>
        public void extendLastColumn()
        {
            ExtendLast = true;
            Rebuild();
        }

        private void OnModelChanged(object sender, EventArgs e) => Rebuild();

        /// <summary>Builds the view from columnHeaders and rows.</summary>
        internal void Rebuild()
        {
            if (m_columnHeaders == null || m_rows == null) return;
            m_bShowing = true;
            try
            {
                Rows.Clear();
                Columns.Clear();
                foreach (CGridColumnHeader h in m_columnHeaders)
                {
                    var col = new DataGridViewTextBoxColumn { HeaderText = h.text, SortMode = DataGridViewColumnSortMode.NotSortable };
                    col.MinimumWidth = Math.Max(2, h.minWidth);
                    col.Width = Math.Max(col.MinimumWidth, h.width);
                    Columns.Add(col);
                }
                if (DummyColumnColor.HasValue)
                {
                    var dummy = new DataGridViewTextBoxColumn { HeaderText = "", ReadOnly = true, SortMode = DataGridViewColumnSortMode.NotSortable };
                    dummy.DefaultCellStyle.BackColor = dummy.DefaultCellStyle.SelectionBackColor = DummyColumnColor.Value;
                    Columns.Add(dummy);
                }
                if (ExtendLast && Columns.Count > 0)
                    Columns[Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                for (int r = 0; r < m_rows.Count; r++)
                {
                    CGridRow row = m_rows[r];
                    row.Owner = this;
                    var vRow = new DataGridViewRow { Height = RowTemplate.Height };
                    vRow.HeaderCell.Value = row.text;
                    Color rowColor = (Alternating && r % 2 == 1) ? m_alternateRowBackColor : m_rowBackColor;
                    for (int c = 0; c < Columns.Count; c++)
                        vRow.Cells.Add(CreateViewCell(ModelCell(r, c), row, rowColor));
                    int idx = Rows.Add(vRow);
                    for (int c = 0; c < Columns.Count; c++)
                    {
                        CGridCell cell = ModelCell(r, c);
                        Rows[idx].Cells[c].ReadOnly = cell == null || !IsEditable(cell, row) || cell is CGridComboBoxCell;
                    }
                }
            }
            finally { m_bShowing = false; }
        }

        private DataGridViewCell CreateViewCell(CGridCell cell, CGridRow row, Color rowColor)
        {
            DataGridViewCell vCell;
            if (cell is CGridComboBoxCell combo)
            {
                var vCombo = new DataGridViewComboBoxCell { FlatStyle = FlatStyle.Flat };
                foreach (CComboBoxItem item in combo.Items) vCombo.Items.Add(item.text ?? "");
                if (!vCombo.Items.Contains(combo.Value)) vCombo.Items.Add(combo.Value);
                vCell = vCombo;
            }
            else vCell = new DataGridViewTextBoxCell();
            vCell.Style.BackColor = (cell != null && !cell.backColor.IsEmpty) ? cell.backColor : rowColor;
            if (cell != null)
            {
                cell.Owner = this;
                cell.ViewCell = vCell;
                vCell.Value = (cell as CGridTextCell)?.Value ?? "";
                if (!cell.enabled) vCell.Style.ForeColor = SystemColors.GrayText;
                if (!cell.selectable || !row.selectable)
                {
                    vCell.Style.SelectionBackColor = vCell.Style.BackColor;
                    vCell.Style.SelectionForeColor = SystemColors.ControlText;
                }
            }
            return vCell;
        }

        internal bool IsEditable(CGridCell cell, CGridRow row) => !cell.readOnly && cell.enabled && cell.selectable && row.selectable;

        /// <summary>Shows a value set from code in the view.</summary>
        internal void ShowValue(CGridTextCell cell)
        {
            if (cell.ViewCell == null || cell.ViewCell.DataGridView != this) return;
            m_bShowing = true;
            try
            {
                if (cell.ViewCell is DataGridViewComboBoxCell vCombo && !vCombo.Items.Contains(cell.Value)) vCombo.Items.Add(cell.Value);
                cell.ViewCell.Value = cell.Value;
                if (cell.ViewCell == CurrentCell && IsCurrentCellInEditMode) RefreshEdit();
            }
            finally { m_bShowing = false; }
        }

        internal CGridRow ModelRow(int rowIndex) => (rowIndex >= 0 && rowIndex < m_rows.Count) ? m_rows[rowIndex] : null;

        internal CGridCell ModelCell(int rowIndex, int colIndex)
        {
            CGridRow row = ModelRow(rowIndex);
            if (row == null || colIndex < 0 || colIndex >= m_columnHeaders.Count || colIndex >= row.cells.Count) return null;
            return row.cells[colIndex];
        }

        /// <summary>An edit in the view: the model takes the value, then cellValueChanged and endCellEdit
        /// run with the cell as sender; a cancel restores the old value.</summary>
        private void OnViewValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_bShowing) return;
            if (!(ModelCell(e.RowIndex, e.ColumnIndex) is CGridTextCell cell)) return;
            string strOld = cell.Value;
            string strNew = Convert.ToString(Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";
            if (strOld == strNew) return;
            m_bShowing = true;
            try { cell.Value = strNew; } finally { m_bShowing = false; }

            var args = new CancelEventArgs();
            cellValueChanged?.Invoke(cell, args);
            if (!args.Cancel)
            {
                args = new CancelEventArgs();
                endCellEdit?.Invoke(cell, args);
            }
            if (args.Cancel)
                BeginInvokeIfPossible(() => cell.Value = strOld);
        }

        private void BeginInvokeIfPossible(Action action)
        {
            if (IsHandleCreated) BeginInvoke(action);
            else action();
        }
    }

    public static partial class MsGridUtils
    {
        public static readonly Color GRID_COLOR_Background = SystemColors.ControlDark;
        public static readonly Color ROW_COLOR_Background = Color.White;
        public static readonly Color CELL_COLOR_ReadOnly = Color.FromArgb(235, 235, 235);

        /// <summary>Resets the layout settings (no filler column, no stretched column, single selection).</summary>
        public static void SetDefault(CMSGrid grid)
        {
            grid.DummyColumnColor = null;
            grid.ExtendLast = false;
            grid.multiselect = false;
            grid.Rebuild();
        }

        /// <summary>Removes all rows and columns.</summary>
        public static void Clear(CMSGrid grid)
        {
            grid.rows.Clear();
            grid.columnHeaders.Clear();
        }

        /// <summary>Switches the alternating row colours on or off.</summary>
        public static void Alternate(CMSGrid grid, bool bAlternate)
        {
            grid.Alternating = bAlternate;
            grid.Rebuild();
        }

        public static void SetComboBoxItems(CGridComboBoxCell cell, List<string> items)
        {
            cell.Items.Clear();
            foreach (string s in items ?? new List<string>()) cell.Items.Add(new CComboBoxItem(s, 0, null));
            cell.Owner?.Rebuild();
        }

        /// <summary>Row and cell under the mouse; returns the column index (-1 outside the value cells).</summary>
        public static int GetRowCell(CMSGrid grid, MouseEventArgs e, out CGridRow row, out CGridCell cell)
        {
            DataGridView.HitTestInfo hit = grid.HitTest(e.X, e.Y);
            row = grid.ModelRow(hit.RowIndex);
            cell = grid.ModelCell(hit.RowIndex, hit.ColumnIndex);
            return cell != null ? hit.ColumnIndex : -1;
        }

        /// <summary>The cell that has the focus, or null.</summary>
        public static CGridCell FindFocusedCell(CMSGrid grid)
        {
            DataGridViewCell current = grid.CurrentCell;
            return current == null ? null : grid.ModelCell(current.RowIndex, current.ColumnIndex);
        }
    }
}
