using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using PelroNex.Photogrammetry;
using PelroNex.UserDefined;

namespace PelroNex.Controls.WorldImageControls.StereoControls
{
    /// <summary>
    /// Represents a Stereo Model DataTable with containing <see cref="StereoDataRow"/> objects.
    /// </summary>
    public class StereoDataTable : DataTable, IEnumerable
    {
        /// <summary>
        /// Supplies the generated column definitions and the storage that edits are written to. It
        /// is also handed to every row.
        /// </summary>
        private readonly GeoRefStereoAviProject _project;

        // Used to disable event logic when
        // initializing table for instance.
        private bool _activateHandlersFlag = true;

        /// <summary>
        /// The cast holds because NewRowFromBuilder always creates StereoDataRow instances.
        /// </summary>
        public StereoDataRow this[int index] => (StereoDataRow)Rows[index];

        public int Count => Rows.Count;

        public StereoDataTable(GeoRefStereoAviProject project)
        {
            _project = project;

            // Set up default stereo columns.
            foreach (var col in StereoDataColumn.GetColumns())
                AddDataColumn(col);

            // Set up any extra user defined columns as specified in the 
            // UserDefinedValues container.
            foreach (var col in _project.CustomAttributes.GetAttributesAsColumns())
                AddDataColumn(col);

            // The handler is attached only after every fixed and generated column exists.
            AssignEventHandlers();
        }

        /// <summary>
        /// This method handles changes to columns in the 
        /// collection that are of type GeneratedDataColumn.
        /// If the user changes the data in a GeneratedDataColumn, 
        /// intercept the Column and Row and take action which in turn
        /// modifies the Value Dictionary reference within the UserDefinedValues class.
        /// </summary>        
        private void OnStereoColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Only generated columns are written back to project storage. Edits to stereo columns
            // are not pushed to the point here.
            if (e.Column is GeneratedDataColumn c)
            {
                StereoDataRow row = (StereoDataRow)e.Row;
                object val = e.ProposedValue;
                DesignerAttributeDefinition attr = new DesignerAttributeDefinition(c.ColumnName, c.DataType);

                // ProposedValue carries the user's new value into storage under the point's
                // reference.
                _project.CustomAttributes.ModifyRootObject_UpdateValue(val, row.StereoPoint, attr);

                Debug.WriteLine
                (
                    "Changed \n" +
                    $"Row {row.StereoPoint.Name} " +
                    $"\nCol {c.ColumnName} " +
                    $"\nProposed Value {e.ProposedValue}"
                );
            }
        }

        /// <summary>
        /// The table has no parameterless constructor for DataTable's own cloning, so the clone
        /// is built as this table was: the stereo columns and the project's attribute columns.
        /// </summary>
        public StereoDataTable Clone() => new StereoDataTable(_project);

        public StereoDataRow NewRow() => (StereoDataRow)base.NewRow();

        /// <summary>
        /// Every row created for this table gets the same project reference. Row loading depends on
        /// it.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            => new StereoDataRow(builder, _project);

        /// <summary>
        /// Tells DataTable which row type it creates.
        /// </summary>
        protected override Type GetRowType() => typeof(StereoDataRow);

        public IEnumerator GetEnumerator() => Rows.GetEnumerator();
        
        internal void Initialize(List<WorldStereoImagePoint> list)
        {
            // Disable events during init.
            RemoveEventHandlers();
            // Clear removes rows only. The fixed and generated columns stay.
            Clear();

            // Enable events post datatable update.
            AssignEventHandlers();

            // Add all the rows.
            list?.ForEach(p => AddNewRow(p));
        }

        /// <summary>
        /// Creates a brand new row, feeds it <see cref="WorldStereoImagePoint"/>
        /// to which the row will be linked to and its contents extracted.
        /// The Row is added and the Table is ready.
        /// </summary>
        internal StereoDataRow AddNewRow(WorldStereoImagePoint p)
        {
            // Disable event handler (see comment in AddGeneratedColumn() method).
            RemoveEventHandlers();

            // The row is filled while the handler is detached. Otherwise, copying stored values
            // into generated cells would raise ColumnChanged and write them straight back to
            // storage.
            var row = NewRow();
                        
            // Feed whatever info we have to fill
            // the row up.
            row.SetStereoPoint(p);

            Rows.Add(row);

            // Enable handler
            AssignEventHandlers();

            return row;
        }

        /// <summary>
        /// Used to delete an entire <see cref="DataRow"/> with an enclosed <see cref="WorldStereoImagePoint"/>
        /// object in it, all in one go.
        /// </summary>
        internal void DeleteRow(WorldStereoImagePoint p)
        {
            // Matching is by reference, so a different point object with equal values is not
            // found.
            int index = GetRowIndexFromPointRef(p);

            // Nothing happens if index not found.
            if (index == -1) return;

            // Disable event handler (see comment in AddGeneratedColumn() method).
            RemoveEventHandlers();
                    
            // Removes the row and also the point's stored user values. Removing only one of them
            // would leave values without a row.
            Rows.Remove(this[index]);
            _project.CustomAttributes.ModifyRootObject_DeleteValue(p);

            // Enable handler
            AssignEventHandlers();            
        }

        /// <summary>
        /// Get the index of the DataRow that matches the object reference (which is not
        /// the same  as matching the string representation of the underlying object).
        /// </summary>
        internal int GetRowIndexFromPointRef(WorldStereoImagePoint p)
        {
            // Linear scan. The first row holding this exact reference wins.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].StereoPoint == p) return i;
            }

            // Matching not found.
            return -1;
        }

        internal WorldStereoImagePoint GetPointFromIndex(int index)
        {
            // Any index out of range, including negative, gives null instead of throwing.
            if (index >= 0 && index < Count)
                return this[index].StereoPoint;

            return null;
        }
               
        /// <summary>
        /// Updates a row assuming the value-stored point
        /// has been updated with new values.
        /// Only searches row that match by reference.
        /// </summary>
        internal void UpdateRowFromPoint(WorldStereoImagePoint p)
        {
            // Disable event handler.
            RemoveEventHandlers();

            // i is advanced inside the loop. Only the first row holding p is refreshed, and
            // nothing happens if no row holds it.
            for (int i = 0; i < Rows.Count;)
            {
                var row = this[i++];

                // Matching by reference.
                if (row.StereoPoint == p)
                {
                    row.UpdateRowFromPoint(p);
                    break;
                }
            }

            // Re-enable event handler.
            AssignEventHandlers();
        }

        /// <summary>
        /// Add a new column. Since we're adding a column programmatically, we must
        /// disable the event handler temporarily otherwise we get a exception
        /// because the data in the Column is null at the point 
        /// when the column is created AND that the underlying object 
        /// does not have the value added yet.
        /// </summary>
        internal void AddGeneratedColumn(DesignerAttributeDefinition attr)
        {
            // Disable event handler.
            RemoveEventHandlers();
            
            // Add the column
            _project.CustomAttributes.ModifyRootObject_AddAttribute(attr);
            // AddDataColumn skips a name already in Columns, but the attribute has already been
            // registered in storage by then.
            AddDataColumn(new GeneratedDataColumn(attr.AttributeName, attr.AttributeType));

            AcceptChanges();

            // Re-enable event handler.
            AssignEventHandlers();
        }
        
        /// <summary>
        /// Adds a column to the <see cref="DataTable"/><see cref="Columns"/>
        /// only if it's not already there done by column name.
        /// </summary>
        private void AddDataColumn(DataColumn col)
        {
            // Columns are identified by name only. A second column with an existing name is
            // dropped silently.
            if (!Columns.Contains(col.ColumnName))
                Columns.Add(col);
        }

        internal void DeleteGeneratedColumn(DesignerAttributeDefinition def)
        {
            // Disable event handler.
            RemoveEventHandlers();
            
            string col = def.AttributeName;
            // Only the table column is removed. Project attribute storage is not changed here.
            if (Columns.Contains(col))
                Columns.Remove(col);

            // Re-enable event handler.
            AssignEventHandlers();
        }

        /// <summary>
        /// Changes the name of the <see cref="DataColumn"/> which the point attribute belongs to.
        /// Filters out some invalid programmatic argument cases.
        /// </summary>
        internal void ChangeGeneratedColumnName(DesignerAttributeDefinition defOld, DesignerAttributeDefinition defNew)
        {
            string colName = defOld.AttributeName;
            Type colType = defOld.AttributeType;

            string newColName = defNew.AttributeName;
            Type newColType = defNew.AttributeType;

            // Empty names, an unchanged name, a type change or an unknown column all make this a
            // no-op. Only renames are supported, not retyping.
            if (string.IsNullOrEmpty(colName) || string.IsNullOrEmpty(newColName)) return;
            if (colName.Equals(newColName) || !colType.Equals(newColType)) return;
            if (!Columns.Contains(colName)) return;

            // Disable event handler.
            RemoveEventHandlers();

            // The column is renamed before storage is replaced, so later value lookups by column
            // name find the new attribute.
            Columns[colName].ColumnName = newColName;

            // Update underlying attribute storage too
            _project.CustomAttributes.ModifyRootObject_ReplaceAttribute(defOld, defNew);

            // Mark the rows to be updated properly.
            AcceptChanges(); 

            // Re-enable event handler.
            AssignEventHandlers();                        
        }

        internal List<WorldStereoImagePoint> GetWorldImagePoints()
        {
            var list = new List<WorldStereoImagePoint>();
            foreach (StereoDataRow row in Rows)
                list.Add(row.StereoPoint);

            return list;
        }

        /// <summary>
        /// A true flag means the handler is detached. AssignEventHandlers attaches only then, so
        /// repeated calls never subscribe twice. Pairs keep no depth count, so they must not be
        /// nested.
        /// </summary>
        private void RemoveEventHandlers()
        {
            ColumnChanged -= OnStereoColumnChanged;
            _activateHandlersFlag = true;
        }

        private void AssignEventHandlers()
        {
            if (_activateHandlersFlag)
            {
                ColumnChanged += OnStereoColumnChanged;
                _activateHandlersFlag = false;
            }
        }
    }
}
