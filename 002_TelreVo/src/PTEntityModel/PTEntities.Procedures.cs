/*
 * Copies staged rows from the Temp tables over the live tile-screen and floor-plan tables inside
 * one transaction, and reports 1 or 0 through both the isSuccess output parameter and the return
 * value. sp_CopyTilesData and sp_CopyRoomsTablesData only choose the tables and column lists.
 * CopyTempTables empties the targets in the given order, refills each one from Temp plus its name,
 * and then commits.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Diagnostics;

namespace PTEntityModel
{
    public partial class PTEntities
    {
        private const string FolderColumns = "[FolderId], [FolderName], [FolderColor], [FolderImage], [FolderX], [FolderY], [GroupId], [ParentFolderId]";
        private const string GroupColumns = "[GroupId], [GroupName], [GroupColor], [GroupX], [GroupY], [IsDefaultSelected]";
        private const string TileColumns = "[TileId], [GroupId], [FolderId], [TileName], [TileColor], [TileImage], [TileX], [TileY]";
        private const string TileProductColumns = "[TileProductsId], [TileId], [ProductId], [Quantity]";
        private const string RoomColumns = "[RoomId], [RoomName], [SortOrder], [IsActive], [IsDeleted]";
        private const string TableColumns = "[TableId], [RoomId], [TableNumber], [IsActive], [IsDeleted]";

        // Replaces the tile screens' tables with the received Temp tables.
        public virtual ObjectResult<Nullable<int>> sp_CopyTilesData(ObjectParameter isSuccess)
        {
            // Wraps the int result in an ObjectResult that yields exactly that one value when
            // enumerated.
            return new ValueResult(CopyTempTables(isSuccess, new[] { "TileProducts", "Tiles", "Folders", "Groups" },
                new[] { "Groups", GroupColumns, "Folders", FolderColumns, "Tiles", TileColumns, "TileProducts", TileProductColumns }));
        }

        // Replaces the floor plan's tables with the received Temp tables.
        public virtual int sp_CopyRoomsTablesData(ObjectParameter isSuccess)
        {
            return CopyTempTables(isSuccess, new[] { "Tables", "Rooms" },
                new[] { "Rooms", RoomColumns, "Tables", TableColumns });
        }

        // tables: names to empty, in that order; copies: pairs of table name and column list, filled from Temp + name.
        private int CopyTempTables(ObjectParameter isSuccess, string[] tables, string[] copies)
        {
            int result = 0;
            try
            {
                // Disposing the transaction without reaching Commit rolls back every DELETE and
                // INSERT, so on failure the live tables keep their rows and result stays 0.
                using (var transaction = Database.BeginTransaction())
                {
                    // Deletes run in the given order, with rows that point at others
                    // (TileProducts, Tiles) removed before the rows they point at; inserts then
                    // run parent-first.
                    foreach (var table in tables)
                        Database.ExecuteSqlCommand("DELETE FROM [" + table + "]");
                    // copies must have an even length; for example, i = 0 with "Rooms" builds
                    // INSERT INTO [Rooms] (RoomColumns) SELECT RoomColumns FROM [TempRooms].
                    for (int i = 0; i < copies.Length; i += 2)
                        Database.ExecuteSqlCommand("INSERT INTO [" + copies[i] + "] (" + copies[i + 1] + ") SELECT " + copies[i + 1] + " FROM [Temp" + copies[i] + "]");
                    transaction.Commit();
                    result = 1;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("PTEntities: copy of the Temp tables into " + string.Join(", ", tables) + " failed: " + ex);
            }
            if (isSuccess != null)
                isSuccess.Value = result;
            return result;
        }

        private class ValueResult : ObjectResult<Nullable<int>>
        {
            private readonly int? _value;

            public ValueResult(int? value)
            {
                _value = value;
            }

            public override IEnumerator<int?> GetEnumerator()
            {
                yield return _value;
            }

            /// <summary>
            /// Nothing to release, because the result holds only the stored int.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
