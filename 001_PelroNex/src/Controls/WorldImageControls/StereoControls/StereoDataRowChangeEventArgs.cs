using System;
using System.Data;

namespace PelroNex.Controls.WorldImageControls.StereoControls
{
    /// <summary>
    /// Event args for a row change operation in a stereomodel <see cref="StereoDataTable"/>. 
    /// </summary>
    internal class StereoDataRowChangeEventArgs : EventArgs
    {
        // Note how we don't raise a row changing or changed event using
        // DataRowChangeEventArgs directly because we needed extra custom info.
        // Each Change with a DataTable also raises a Row Change event,
        // even when programmatically editing values from WorldStereoImagePoint that don't necessarily belong
        // to the DataTable. For e.g. update/delete of a row wouldn't be useful in this case.
        // We simply create our own wrapper class of EventArgs to raise our own Changes in this scenario.
        internal StereoDataRow Row { get; }
        /// <summary>
        /// Reuses DataRowAction so listeners can tell add, change and delete apart without
        /// DataRowChangeEventArgs, which the table would raise for every programmatic edit.
        /// </summary>
        internal DataRowAction Action { get; }

        internal StereoDataRowChangeEventArgs(StereoDataRow row, DataRowAction action)
        {
            Row = row;
            Action = action;
        }
    }
}
