/*
 * Single shared set of column layout numbers for a three-column list: the widths are settable,
 * while the left edges and total are derived from them. Each width change recomputes the left
 * edges, raises ColumnsSet for code that lays out the columns, then sends change notification
 * naming the derived properties that moved with it.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.ComponentModel;
using Evratra.Secretary.Common;
using Evratra.Secretary.Organise;
using System.Timers;



namespace Evratra.Secretary.App
{
    #region Columns data

    public class DataVMColumns : BaseVM, INotifyPropertyChanged
    {
        static DataVMColumns instance = null;
        ColumnsSet columnsSet;

        /// <summary>
        /// The instance is created lazily on the first call and laid out once before return; no
        /// ColumnsSet handler can be attached yet at that point.
        /// </summary>
        public static DataVMColumns GetDataVMColumns()
        {
            if (instance == null)
            {
                instance = new DataVMColumns();
                instance.SetColumns();
            }

            return instance;
        }

        public int ColumnAIconLeft { get; set; }
        public int ColumnALeft { get; set; }
        public int ColumnBLeft { get; set; }
        public int ColumnCLeft { get; set; }

        int columnAIconWidth = 21;
        /// <summary>
        /// Fixed at 21; the setter discards assignments.
        /// </summary>
        public int ColumnAIconWidth { get { return columnAIconWidth; } set { } }

        int columnAWidth = 150;
        public int ColumnAWidth
        {
            get { return columnAWidth; }
            set
            {
                if (columnAWidth != value)
                {
                    columnAWidth = value;
                    // Edges are recomputed before notification, so listeners reading ColumnBLeft
                    // or ColumnCLeft see the new values.
                    SetColumns();
                    DoPropertyChanged("ColumnAWidth", new string[] { "ColumnAAddIconWidth", "ColumnBLeft", "ColumnCLeft", "TotalWidth" });

                }
            }
        }
        /// <summary>
        /// With the defaults this is 150 + 21 = 171.
        /// </summary>
        public int ColumnAAddIconWidth { get { return this.columnAWidth + this.columnAIconWidth; } }

        int columnBWidth = 200;
        public int ColumnBWidth
        {
            get { return columnBWidth; }
            set
            {
                if (columnBWidth != value)
                {
                    columnBWidth = value;
                    SetColumns();
                    DoPropertyChanged("ColumnBWidth", new string[] { "ColumnCLeft", "TotalWidth" });

                }
            }
        }
        int columnCWidth = 150;
        public int ColumnCWidth
        {
            get { return columnCWidth; }
            set
            {
                // Unlike the other widths, this setter has no equality check, so assigning the
                // same value still recomputes and notifies.
                columnCWidth = value;
                SetColumns();
                DoPropertyChanged("ColumnCWidth", new string[] { "TotalWidth" });
            }

        }

        int totalWidth = 500;
        /// <summary>
        /// Computed from the current widths plus the left margin, e.g. 150 + 200 + 150 + 45 = 545
        /// with the defaults.
        /// </summary>
        public int TotalWidth { get { return this.columnAWidth + this.columnBWidth + this.columnCWidth + this.ColumnALeft; } }

        private void SetColumns()
        {
            ColumnAIconLeft = 25;
            ColumnALeft = 45;
            // Columns are separated by 2-unit gaps: with the default widths, ColumnBLeft is 45 +
            // 150 + 2 = 197 and ColumnCLeft is 197 + 200 + 2 = 399.
            ColumnBLeft = ColumnALeft + ColumnAWidth + 2;
            ColumnCLeft = ColumnBLeft + ColumnBWidth + 2;
            if (columnsSet != null) columnsSet();
        }

        /// <summary>
        /// Public add/remove wrapper over the private delegate that SetColumns invokes.
        /// </summary>
        public event ColumnsSet ColumnsSet
        {
            add { columnsSet += value; }
            remove { columnsSet -= value; }
        }
    }
    #endregion
}
