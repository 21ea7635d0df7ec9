using System;
using System.Data;
using System.Linq;
using System.Reflection;

using PelroNex.Photogrammetry;
using PelroNex.UserDefined;

namespace PelroNex.Controls.WorldImageControls.StereoControls
{
    /// <summary>
    /// Class that represents a column generated (from a <see cref="DesignerAttributeDefinition"/>).
    /// </summary>
    internal class GeneratedDataColumn : DataColumn
    {
        /// <summary>
        /// The column name is also the attribute name. Row loading and the table's change handler
        /// rebuild a DesignerAttributeDefinition from ColumnName and DataType, so both must match
        /// the stored definition.
        /// </summary>
        internal GeneratedDataColumn(string columnName, Type dataType) 
            : base(columnName, dataType) { }
    }

    /// <summary>
    /// Class that represents a <see cref="DataColumn"/> that belongs to
    /// a <see cref="StereoDataRow"/> from a <see cref="StereoDataTable"/>.
    /// </summary>
    internal class StereoDataColumn : DataColumn
    {
        /// <summary>
        /// The property name available from <see cref="WorldStereoImagePoint"/>.
        /// This is the direct link between the column and the actual value in 
        /// the <see cref="WorldStereoImagePoint"/> object.
        /// </summary>
        internal string StereoPropertyName { get; }

        /// <summary>
        /// StereoPropertyName must name a public instance property of WorldStereoImagePoint,
        /// because rows read it by reflection. colName is only the header text and may differ.
        /// </summary>
        internal StereoDataColumn(string stereoPropertyName, string colName, Type colType) 
            : base(colName, colType) => StereoPropertyName = stereoPropertyName;

        /// <summary>
        /// The columns used in the table to display the basic 
        /// Stereo image information.
        /// </summary>
        internal static StereoDataColumn[] GetColumns() 
            => new StereoDataColumn[] 
        {
            new StereoDataColumn("Name", "Name", typeof(string)),
            new StereoDataColumn("PointType", "Point Type", typeof(PointTypeEnum)),
            new StereoDataColumn("LeftX", "Left X", typeof(float)),
            new StereoDataColumn("LeftY", "Left Y", typeof(float)),
            new StereoDataColumn("RightX", "Right X", typeof(float)),
            new StereoDataColumn("RightY", "Right Y", typeof(float)),
            new StereoDataColumn("WorldX", "World X", typeof(double)),
            new StereoDataColumn("WorldY", "World Y", typeof(double)),
            new StereoDataColumn("WorldZ", "World Z", typeof(double)),
            new StereoDataColumn("BaselineDistance", "Distance", typeof(double)),
            new StereoDataColumn("LeftErrorXY", "Left Error XY", typeof(double)),
            new StereoDataColumn("RightErrorXY", "Right Error XY", typeof(double)),
            new StereoDataColumn("Height", "Height", typeof(double)),
            new StereoDataColumn("Length", "Length", typeof(double))
        };
    }

    /// <summary>
    /// Represents a <see cref="DataRow"/> that belongs to a <see cref="StereoDataTable"/>.
    /// </summary>
    public class StereoDataRow : DataRow
    {
        private readonly GeoRefStereoAviProject _project;
        /// <summary>
        /// Property lookups see only public instance members. A StereoPropertyName that resolves to
        /// nothing leaves prop null at the CanRead check.
        /// </summary>
        private static readonly BindingFlags _flags = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// The object this <see cref="DataRow"/> represents.
        /// </summary>
        internal WorldStereoImagePoint StereoPoint { get; set; }
        
        /// <summary>
        /// Behaves like a constructor and sets up internal attributes.
        /// </summary>
        protected internal StereoDataRow(DataRowBuilder builder, GeoRefStereoAviProject project) : base(builder)
        {
            _project = project;
            // Starts with an empty point, so StereoPoint is not null before SetStereoPoint is
            // called.
            StereoPoint = new WorldStereoImagePoint();
        }

        /// <summary>
        /// Sets the reference for <see cref="StereoPoint"/> and updates the 
        /// entire remainder of the <see cref="DataRow"/>'s columns from
        /// the <see cref="WorldStereoImagePoint"/> passed.
        /// </summary>
        internal void SetStereoPoint(WorldStereoImagePoint p)
        {
            // A null point leaves both the current reference and the row's values unchanged.
            if (p == null) return;
            StereoPoint = p;
            UpdateRowFromPoint(StereoPoint);
        }                

        /// <summary>
        /// Assuming this <see cref="DataRow"/> is already pointing at a valid <see cref="WorldStereoImagePoint"/>
        /// (i.e. <see cref="StereoPoint"/>) this method updates all of the values in this row from the
        /// <see cref="WorldStereoImagePoint"/> object.
        /// </summary>
        internal void UpdateRowFromPoint(WorldStereoImagePoint point)
        {
            Type type = point.GetType();
            
            // Reflection fills only the fixed stereo columns. Generated columns are filled below
            // from the project's stored values, not from point properties.
            foreach (var col in Table.Columns.OfType<StereoDataColumn>())
            {
                PropertyInfo prop = type.GetProperty(col.StereoPropertyName, _flags);

                // Write-only properties have no value to show, so their cells keep what they held.
                if (!prop.CanRead) continue;

                object val = prop.GetValue(point, null);
                this[col] = val;
            }

            // When the point has no stored user values, generated cells are emptied (DBNull), so a
            // row given another point keeps none of the previous point's values.
            if (!_project.CustomAttributes.PointExistsInDefinitions(point))
            {
                foreach (var col in Table.Columns.OfType<GeneratedDataColumn>())
                    this[col] = DBNull.Value;
                return;
            }

            foreach (var col in Table.Columns.OfType<GeneratedDataColumn>())
            {
                // The lookup key is rebuilt from the column, so a renamed or retyped column only
                // finds values stored under the same name and type.
                DesignerAttributeDefinition genDef = new DesignerAttributeDefinition(col.ColumnName, col.DataType);
                string val = _project.CustomAttributes.GetUserDefinedValue(genDef, point);
                // Stored user values are strings and are converted to the column's type before
                // being assigned.
                this[col] = UserValuesParser.StringToDataTableValue(val, col.DataType);
            } 
        }        

        /// <summary>
        /// Return the string representation of the underlying <see cref="WorldStereoImagePoint"/>.
        /// </summary>
        internal string GetRowPointSerialNumber() => StereoPoint?.SerialNumber.ToString() ?? string.Empty;

        /// <summary>
        /// Create a brand new sterepoint from the values in this row.
        /// </summary>        
        private WorldStereoImagePoint CreatePointFromRow()
        {
            WorldStereoImagePoint point = new WorldStereoImagePoint();

            Type type = point.GetType();            
            
            foreach (var col in Table.Columns.OfType<StereoDataColumn>())
            {                
                PropertyInfo prop = type.GetProperty(col.StereoPropertyName, _flags);

                // Read-only properties are skipped, so they keep the values of a fresh point.
                if (!prop.CanWrite) continue;

                object val = this[col] != DBNull.Value ? this[col] : string.Empty;
                prop.SetValue(point, val, null);
            }

            return point;
        }
    }
}
