/*
 * Keeps a local copy of the folder list and the time it was last synced. The caller passes in
 * folder records, and each one is inserted or updated in the TempFolders table. The image for each
 * folder is then downloaded into an Images\Tiles folder under the application path. The last-sync
 * timestamp lives in the SyncDetails row named "Folders", which is read and written by the first
 * two methods.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;

namespace TelreVo.DAO
{
    internal class FolderDAO : BaseDA
    {
        #region Folder

        /// <summary>
        /// Get Folder Last Sync Date
        /// </summary>
        /// <returns></returns>
        public DateTime GetFolderLastSyncDate()
        {
            // SingleOrDefault throws if more than one SyncDetails row is named "Folders", and
            // gives null when there is none.
            var syncDate = PTDB.SyncDetails.Where(t => t.TableName == "Folders").Select(p => p.LastSyncDate)
                                .SingleOrDefault();
            // With no stored date, CoreHelper.DefaultDateTime is returned, so a first sync starts
            // from that default.
            return syncDate != null ? Convert.ToDateTime(syncDate) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Update Sync Date
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns></returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isSuccess = false;
            try
            {

                // Every row named "Folders" is updated. If no such row exists, nothing changes,
                // yet the method still returns true.
                var syncDetailsTable = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "Folders");
                foreach (var syncDetail in syncDetailsTable)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FolderDAO", "UpdateSyncDateTime", ex.ToString(), string.Empty);
            }

            return isSuccess;
        }

        /// <summary>
        /// Save folder
        /// </summary>
        /// <param name="folderData"></param>
        /// <returns></returns>
        public bool SaveFolders(IList<FolderDTO> folderData)
        {
            // The return value means failure: true says at least one folder, or the whole batch,
            // hit an error.
            bool isError = false;
            int folderId = 0;
            string folderImageUrl = string.Empty;
            TempFolders existingFolder = null;
            // The existing ids are read once, before the loop. An id that is missing from the
            // table and appears twice in the input is therefore treated as new both times.
            var tempfolders = PTDB.TempFolders.Select(m => m.FolderId).ToArray();
            try
            {
                // Turned off for the batch and turned back on after the catch blocks.
                PTDB.Configuration.AutoDetectChangesEnabled = false;
                // A parent id of 0 becomes null, so no parent is stored; for example, a parent of
                // 5 stays 5.
                var temps = folderData.Select(folder => new TempFolders
                {
                    FolderId = (int)folder.tileFolderId,
                    FolderName = folder.tileFolderName,
                    ParentFolderId = folder.parentTileFolderId == 0 ? null : (short?)folder.parentTileFolderId,
                    FolderX = folder.tileFolderX,
                    FolderY = folder.tileFolderY,
                    FolderImage = folder.folderImage,
                    FolderColor = folder.color,
                    GroupId = (int?)folder.tileGroupId
                })
                          .ToList();

                // temps is projected from folderData in the same order, so index pairs each temp
                // row with its source record, which holds the image URL.
                var index = 0;

                foreach (var folder in temps)
                {
                    folderId = folder.FolderId;
                    folderImageUrl = folderData[index].folderImageUrl;
                    index++;
                    //Saving folder to local database.
                    if (!tempfolders.Contains(folder.FolderId))
                    {
                        PTDB.TempFolders.Add(folder);
                    }
                    else
                    {
                        existingFolder = PTDB.TempFolders.Where(m => m.FolderId == folder.FolderId).FirstOrDefault();
                        if (existingFolder != null)
                        {
                            existingFolder.FolderId = folder.FolderId;
                            existingFolder.FolderName = folder.FolderName;
                            existingFolder.ParentFolderId = folder.ParentFolderId;
                            existingFolder.FolderX = folder.FolderX;
                            existingFolder.FolderY = folder.FolderY;
                            existingFolder.FolderImage = folder.FolderImage;
                            existingFolder.FolderColor = folder.FolderColor;
                            existingFolder.GroupId = folder.GroupId;
                        }
                    }

                    // Saving inside the loop commits each folder separately. Folders saved before
                    // a later failure stay saved.
                    PTDB.SaveChanges();
               

                    //Download image to local disk.
                    try
                    {
                        // A download needs both an image name and a URL; if either is empty, the
                        // folder is saved without an image.
                        if (!string.IsNullOrEmpty(folder.FolderImage) && !string.IsNullOrEmpty(folderImageUrl))
                        {
                            var tilesFolder = Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Tiles");
                            var result = Directory.Exists(tilesFolder);
                            if (!result)
                                Directory.CreateDirectory(tilesFolder);

                            var imagePath = GetTileImagePath(tilesFolder, folder.FolderImage);
                            // An image already on disk is never downloaded again, even if the URL
                            // has changed.
                            if (!File.Exists(imagePath))
                            {
                                using (var client = new WebClient())
                                {
                                    client.DownloadFile(folderImageUrl, imagePath);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An image error is caught here, so the loop goes on to the next folder
                        // and the record that was just saved is kept.
                        isError = true;
                        AppLog.Error("FolderDAO", "SaveFolders(1)", "Error in record - FolderID: " + folderId + ", Error Message: " + e.ToString(), string.Empty);
                    }

                    
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // Each property that fails validation is logged. The folder id is the one being
                // processed when the save threw.
                foreach (var validationResult in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationResult.ValidationErrors)
                    {
                        AppLog.Error("FolderDAO", "SaveFolders(2)", "Error in record - FolderID: " + folderId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, string.Empty);
                    }
                }
                isError = true;
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("FolderDAO", "SaveFolders(3)", "Error in record - FolderID: " + folderId + ", Error Message: " + ex.ToString(), string.Empty);
                isError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("FolderDAO", "SaveFolders(4)", "Error in record - FolderID: " + folderId + ", Error Message: " + ex.ToString(), string.Empty);
                isError = true;
            }
            catch (Exception ex)
            {
                isError = true;
                AppLog.Error("FolderDAO", "SaveFolders(5)", "Error in record - FolderID: " + folderId + ", Error Message: " + ex.ToString(), string.Empty);
            }

            // Reached after any caught exception, so change detection is turned back on even when
            // the batch stops early.
            PTDB.Configuration.AutoDetectChangesEnabled = true;
            return isError;
        }

        /// <summary>
        /// Resolves imageName against tilesFolder and throws unless the result lies inside it;
        /// SaveFolders catches this as an image error for that folder.
        /// </summary>
        private static string GetTileImagePath(string tilesFolder, string imageName)
        {
            // A trailing separator is added so that a sibling such as "TilesOther" cannot pass the
            // prefix test for "Tiles".
            var baseFull = Path.GetFullPath(tilesFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(tilesFolder, imageName));
            // For example, "a.png" resolves to ...\Images\Tiles\a.png and passes, while "..\a.png"
            // resolves to ...\Images\a.png and throws.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Folder image name resolves outside the tiles folder: " + imageName);
            return fullPath;
        }
        #endregion

    }
}
