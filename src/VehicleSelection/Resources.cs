namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// The texts and files that the X database code reads: queries with #…# place holders for the table names.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The OBD functions of a year: function text id, help id (0 where none), the equipment's xxxxNr as vsPath,
        /// and its OBD1_Prot, for each equipment under the year #YEARID# whose OBD1_Prot has rows in #FUNCTABLE#.
        /// </summary>
        internal const string GetOBDFunctions =
            "SELECT f.#COLUMN#, COALESCE(f.HelpID, 0), e.xxxxNr, e.OBD1_Prot " +
            "FROM #X3# y " +
            "INNER JOIN #X4# st ON st.AarNr = y.AarNr " +
            "INNER JOIN #X5# en ON en.SystypNr = st.SystypNr " +
            "INNER JOIN #X6# sy ON sy.xNr = en.xNr " +
            "INNER JOIN #X7# g ON g.xxNr = sy.xxNr " +
            "INNER JOIN #X8# e ON e.xxxNr = g.xxxNr " +
            "INNER JOIN #FUNCTABLE# f ON f.OBD1_Prot = e.OBD1_Prot " +
            "WHERE y.AarNr = '#YEARID#'";

        /// <summary>
        /// Deletes each row that no child row points at, from the gearboxes up to the brands.
        /// </summary>
        internal const string CleanUpTablesAfterDeletion_BottomUp =
            "DELETE FROM #X7# WHERE xxxNr NOT IN (SELECT xxxNr FROM #X8#);" +
            "DELETE FROM #X6# WHERE xxNr NOT IN (SELECT xxNr FROM #X7#);" +
            "DELETE FROM #X5# WHERE xNr NOT IN (SELECT xNr FROM #X6#);" +
            "DELETE FROM #X4# WHERE SystypNr NOT IN (SELECT SystypNr FROM #X5#);" +
            "DELETE FROM #X3# WHERE AarNr NOT IN (SELECT AarNr FROM #X4#);" +
            "DELETE FROM #X2# WHERE ModellNr NOT IN (SELECT ModellNr FROM #X3#);" +
            "DELETE FROM #X1# WHERE MaerkeNr NOT IN (SELECT MaerkeNr FROM #X2#);";

        /// <summary>
        /// Deletes each row whose parent is gone, from the models down to the equipments.
        /// </summary>
        internal const string CleanUpTablesAfterDeletion_TopDown =
            "DELETE FROM #X2# WHERE MaerkeNr NOT IN (SELECT MaerkeNr FROM #X1#);" +
            "DELETE FROM #X3# WHERE ModellNr NOT IN (SELECT ModellNr FROM #X2#);" +
            "DELETE FROM #X4# WHERE AarNr NOT IN (SELECT AarNr FROM #X3#);" +
            "DELETE FROM #X5# WHERE SystypNr NOT IN (SELECT SystypNr FROM #X4#);" +
            "DELETE FROM #X6# WHERE xNr NOT IN (SELECT xNr FROM #X5#);" +
            "DELETE FROM #X7# WHERE xxNr NOT IN (SELECT xxNr FROM #X6#);" +
            "DELETE FROM #X8# WHERE xxxNr NOT IN (SELECT xxxNr FROM #X7#);";

        /// <summary>
        /// An empty Access database; for the Jet engine used here, an empty file.
        /// </summary>
        internal static readonly byte[] empty = new byte[0];
    }
}
