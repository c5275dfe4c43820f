/*
 * Stages incoming tile data in a local database and downloads tile images to local disk, recording
 * when tiles were last synced. SaveTiles turns each DTO into a TempTiles entity, inserts or
 * updates it, and saves after each tile. It then downloads the tile's image into Images\Tiles
 * under the application path, using GetTileImagePath to keep the file inside that folder. Errors
 * are logged and reported through the return values, not thrown. GetTileLastSyncDate and
 * UpdateSyncDateTime read and write the SyncDetails rows whose TableName is "Tiles".
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;

namespace TelreVo.DAO
{
    /// <summary>
    /// Class to Tile Database
    /// </summary>
    public class TileDAO : BaseDA
    {
        #region Public Functions

        /// <summary>
        /// To Get Last Synnc Date
        /// </summary>
        /// <returns></returns>
        public DateTime GetTileLastSyncDate()
        {
            // SingleOrDefault throws if more than one "Tiles" row exists, and that exception is
            // not caught here; with no row, date is null.
            var date = PTDB.SyncDetails.Where(p => p.TableName == "Tiles")
                .Select(p => p.LastSyncDate)
                .SingleOrDefault();

            // A missing row or a null LastSyncDate both yield CoreHelper.DefaultDateTime.
            return date.HasValue ? Convert.ToDateTime(date) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// To Save/Update Tiles Data
        /// </summary>
        /// <param name="tileData"></param>
        /// <returns></returns>
        public bool SaveTiles(IList<TileDTO> tileData)
        {
            // The result is a failure flag: true means at least one error was logged. This is the
            // opposite sense to UpdateSyncDateTime's result.
            var isSyncFailed = false;
            // tileID and folderID hold the tile being processed so that every catch handler can
            // log which record failed.
            var tileID = 0;
            int? folderID = null;
            var tileImageUrl = string.Empty;

            // Get All Existing Tile Ids
            var tileIds = PTDB.TempTiles.Select(m => m.TileId).ToArray();

            // The ID snapshot is read once, before this try. A TileId repeated within tileData
            // therefore takes the add path both times.
            try
            {
                // Change detection is switched off for the loop and switched back on after all the
                // catch blocks, so it is restored even when an error is caught.
                PTDB.Configuration.AutoDetectChangesEnabled = false;

                #region Save Tiles Details

                // Convert All Web DTO and Store in List
                var listTiles = tileData.Select(tile => new TempTiles
                                                {
                                                    TileId = tile.tileId,
                                                    FolderId = tile.tileFolderId == 0 ? null : (int?)tile.tileFolderId,
                                                    TileName = tile.tileName,
                                                    TileX = tile.tileX,
                                                    GroupId = tile.tileGroupId,
                                                    TileY = tile.tileY,
                                                    TileImage = tile.tileImage,
                                                    TileColor = tile.color

                                                }).ToList();

                // index walks tileData in step with listTiles, because Select keeps order and
                // count. The third entity pairs with tileData[2] to get its tileImageUrl, which
                // TempTiles has no field for.
                var index = 0;

                // Process 1 by 1 Tile
                foreach (var tile in listTiles)
                {
                    tileID = tile.TileId;
                    folderID = tile.FolderId;
                    tileImageUrl = tileData[index].tileImageUrl;
                    index++;

                    // Contains on the array is a linear scan for each tile.
                    if (!tileIds.Contains(tile.TileId))
                    {                        
                        // Add New Tiles
                        PTDB.TempTiles.Add(tile);
                    }
                    else
                    {                       
                        // Update Tiles
                        TempTiles updatingTile = PTDB.TempTiles.Where(m => m.TileId == tile.TileId).FirstOrDefault();

                        // The query returns null if the row is gone since the snapshot; then the
                        // tile is silently skipped.
                        if (updatingTile != null)
                        {
                            updatingTile.TileId = tile.TileId;
                            updatingTile.FolderId = tile.FolderId;
                            updatingTile.TileName = tile.TileName;
                            updatingTile.TileX = tile.TileX;
                            updatingTile.TileY = tile.TileY;
                            updatingTile.GroupId = tile.GroupId;
                            updatingTile.TileImage = tile.TileImage;                            
                            updatingTile.TileColor = tile.TileColor; 
                        }
                    }

                    // Saving per tile keeps earlier tiles committed when a later one fails. A save
                    // error jumps to the outer catches and ends the loop, so the remaining tiles
                    // are not processed.
                    PTDB.SaveChanges();

                    // Image errors stay per tile: they are logged, the flag is set, and the loop
                    // goes on to the next tile.
                    try
                    {
                        // TileImage supplies the local file name and tileImageUrl the source; both
                        // must be non-empty.
                        if (!(string.IsNullOrEmpty(tile.TileImage)) && !(string.IsNullOrEmpty(tileImageUrl)))
                        {
                            bool folderExists = Directory.Exists(Path.Combine(ApplicationVariables.ApplicationPath, ("Images\\Tiles")));

                            if (!folderExists)
                                Directory.CreateDirectory(Path.Combine(ApplicationVariables.ApplicationPath, ("Images\\Tiles")));

                            // A name that resolves outside the tiles folder throws
                            // InvalidOperationException here, which the inner catch logs.
                            string tileImagePath = GetTileImagePath(tile.TileImage);

                            // An existing file is never downloaded again, so new content under the
                            // same name keeps the old local copy.
                            if (!(File.Exists(tileImagePath)))
                            {
                                using (System.Net.WebClient myWebClient = new System.Net.WebClient())
                                {
                                    myWebClient.DownloadFile(tileImageUrl, tileImagePath);
                                }
                            }
                        }
                    }
                    catch (Exception innerEx)
                    {
                        // Log - Error for this TileID folderID
                        isSyncFailed = true;
                        AppLog.Error("TileDAO", "SaveTiles(1)", "Error in record - TileID: " + tileID + ", FolderID: " + folderID + ", Error Message: " + innerEx.ToString(), "");
                    }
                }

                #endregion
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var validationErrors in ex.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        // Log - Error for this TileID folderID
                        AppLog.Error("TileDAO", "SaveTiles(2)", "Error in record - TileID: " + tileID + ", FolderID: " + folderID
                            + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isSyncFailed = true;
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                // Log - Error for this TileID & folderID
                AppLog.Error("TileDAO", "SaveTiles(3)", "Error in record - TileID: " + tileID + ", FolderID: " + folderID + ", Error Message: " + ex.ToString(), "");
                isSyncFailed = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                // Log - Error for this TileID & folderID
                AppLog.Error("TileDAO", "SaveTiles(4)", "Error in record - TileID: " + tileID + ", FolderID: " + folderID + ", Error Message: " + ex.ToString(), "");
                isSyncFailed = true;
            }
            catch (Exception ex)
            {
                // Log - Error for this TileID & folderID
                isSyncFailed = true;
                // These handlers catch failures from SaveChanges or the DTO conversion. Each one
                // logs the last tile touched and sets the flag instead of rethrowing.
                AppLog.Error("TileDAO", "SaveTiles(5)", "Error in record - TileID: " + tileID + ", FolderID: " + folderID + ", Error Message: " + ex.ToString(), "");
            }

            PTDB.Configuration.AutoDetectChangesEnabled = true;

            return isSyncFailed;
        }

        /// <summary>
        /// Update Sync Date and Time
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns></returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            // status becomes true only once SaveChanges has returned without an exception.
            bool status = false;

            try
            {
                // Every matching row gets the date. If no row matches, SaveChanges has nothing to
                // write and the method still returns true.
                var syncDetails = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "Tiles");

                foreach (SyncDetails syncDetail in syncDetails)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                status = true;
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers see just a false result.
                AppLog.Error("TileDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return status;
        }
        #endregion

        /// <summary>
        /// Builds the local path of a tile image inside the Images\Tiles folder
        /// </summary>
        /// <param name="tileImage"></param>
        /// <returns></returns>
        private static string GetTileImagePath(string tileImage)
        {
            // The folder is normalised to a full path with exactly one trailing separator. Without
            // it, the prefix check below could also accept a sibling such as a "Tiles2" folder.
            string tilesFolder = Path.GetFullPath(Path.Combine(ApplicationVariables.ApplicationPath, ("Images\\Tiles")))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments. With the folder at C:\App\Images\Tiles\, the
            // name "..\x.png" becomes C:\App\Images\x.png. A rooted name replaces the folder
            // entirely.
            string fullPath = Path.GetFullPath(Path.Combine(tilesFolder, tileImage));

            // The comparison ignores case, so C:\app\images\tiles\a.png still counts as inside
            // C:\App\Images\Tiles\.
            if (!fullPath.StartsWith(tilesFolder, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Tile image name '" + tileImage + "' does not resolve to a file inside the tiles folder.");

            return fullPath;
        }
    }
}
