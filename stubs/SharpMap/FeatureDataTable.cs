// Replaces SharpMap.Data.FeatureDataTable and FeatureDataRow from SharpMap, which no package
// registry serves for this code. This is a replacement (stand-in) written from the callers in
// 001_PelroNex/src: a DataTable whose rows carry an NTS geometry beside their attribute columns.
using System;
using System.Data;
using NetTopologySuite.Geometries;

namespace SharpMap.Data
{
    /// <summary>A table of features: attribute columns plus one geometry per row.</summary>
    public class FeatureDataTable : DataTable
    {
        /// <summary>A new, detached row with this table's columns and no geometry.</summary>
        public new FeatureDataRow NewRow() => (FeatureDataRow)base.NewRow();

        /// <summary>Adds a row made by NewRow.</summary>
        public void AddRow(FeatureDataRow row) => Rows.Add(row);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FeatureDataRow(builder);

        protected override Type GetRowType() => typeof(FeatureDataRow);
    }

    /// <summary>A row of a FeatureDataTable: its attribute values and its geometry.</summary>
    public class FeatureDataRow : DataRow
    {
        internal FeatureDataRow(DataRowBuilder builder) : base(builder) { }

        public Geometry Geometry { get; set; }
    }
}
