using System.Windows.Forms;
using System.Data;

namespace GALMEZA.Counter
{
    /// <summary>
    /// Данные, которые надо экспортировать
    /// в формат Excel
    /// </summary>
    public class DataExport
    {
        /// <summary> данные </summary>
        public DataGridView grid;
        /// <summary> начальный номер колонки </summary>
        public int col;
        /// <summary> начальный номер строки </summary>
        public int row;
        /// <summary> конечный номер колонки </summary>
        public int maxcol;
        /// <summary> конечный номер строки </summary>
        public int maxrow;

        public DataExport()
        {
        }

        public DataExport(DataGridView grid, int col, int maxcol, int row, int maxrow)
        {
            this.grid = grid;
            this.col = col;
            this.row = row;
            this.maxcol = maxcol;
            this.maxrow = maxrow;

            // Zero for both bounds means "whole grid": the bounds become the grid's column and row
            // counts, so a caller can't ask for an empty range this way.
            if(maxcol == 0 && maxrow == 0)
            {
                this.maxcol = grid.ColumnCount;
                this.maxrow = grid.RowCount;
            }
            
        }
        public DataExport(DataTable table, int col, int row)
        {
            // A fresh grid is made only to hold the table as its data source; the end bounds come
            // from the table itself, not from this grid.
            grid = new DataGridView();
        
            grid.DataSource = table;
            this.col = col;
            this.row = row;
            this.maxcol = table.Columns.Count;
            this.maxrow = table.Rows.Count;
        }
    }
}
