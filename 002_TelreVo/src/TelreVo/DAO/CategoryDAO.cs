/*
 * Brings category records from a list of DTOs into the Categories table, downloads each category's
 * image into an Images\Categories folder under the application path, and tracks the last sync time
 * in SyncDetails under "Category". SaveCategories inserts or updates each category by id, commits
 * it, and then fetches its image. A failed image download is logged and the loop moves on. A
 * database error ends the loop, but earlier categories stay saved. GetImagePathInFolder keeps
 * image file names from resolving outside the categories folder.
 */
using System;
using System.Collections.Generic;
using TelreVo.Common;
using PTEntityModel;
using System.Linq;
using TelreVo.DTO;
using System.IO;
using System.Net;

namespace TelreVo.DAO
{
    public class CategoryDAO : BaseDA
    {
        public CategoryDAO()
            : base()
        {

        }

        /// <summary>
        /// Same pattern as the campaign sync date: no row gives CoreHelper.DefaultDateTime, more
        /// than one row throws, and a stored time is moved back two minutes.
        /// </summary>
        public DateTime GetCategoryLastSyncDate()
        {
            DateTime? syncDate = PTDB.SyncDetails.Where(p => p.TableName == "Category").Select(p => p.LastSyncDate).SingleOrDefault();
            return syncDate != null ? Convert.ToDateTime(syncDate).AddMinutes(-2) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Returns true if any database or image error occurred and false only when every category
        /// and image was handled.
        /// </summary>
        public bool SaveCategories(IList<CategoryDTO> categoryData)
        {
            bool saveError = false;
            Categories categories = null;
            int id = 0;
            string imageUrl = string.Empty;

            // Existing ids are read once, before the loop, and decide between insert and update
            // for each incoming category.
            int[] categoriesID = PTDB.Categories.Select(m => m.CategoryId).ToArray();

            try
            {
                // The projection keeps the input order, so index n of categoriesDetail matches
                // index n of categoryData.
                var categoriesDetail = categoryData.Select(category => new Categories()
                {
                    CategoryId = category.categoryId,
                    CategoryName = category.categoryName,
                    ParentCategoryId = category.parentCategoryId,
                    SortOrder = category.sortOrder,
                    CategoryImage = category.categoryImage,
                    IsActive = category.isActive,
                    IsDeleted = category.isDeleted,
                }).ToList();

                int rowCount = 0;
                foreach (var category in categoriesDetail)
                {
                    // The entity has no image URL field, so rowCount pairs each entity with its
                    // DTO to get the download URL.
                    imageUrl = categoryData[rowCount].categoryImageUrl;
                    rowCount = rowCount + 1;
                    id = category.CategoryId;
                    if (!categoriesID.Contains(category.CategoryId))
                    {
                        PTDB.Categories.Add(category);
                    }
                    else
                    {
                        // Copies the incoming values onto the tracked row; if the row was deleted
                        // after the id snapshot, the lookup returns null and the category is
                        // skipped without an update.
                        categories = PTDB.Categories.Where(m => m.CategoryId == category.CategoryId).FirstOrDefault();
                        if (categories != null)
                        {
                            categories.CategoryId = category.CategoryId;
                            categories.CategoryName = category.CategoryName;
                            categories.ParentCategoryId = category.ParentCategoryId;
                            categories.SortOrder = category.SortOrder;
                            categories.CategoryImage = category.CategoryImage;
                            categories.IsActive = category.IsActive;
                            categories.IsDeleted = category.IsDeleted;
                        }
                    }

                    // Commits each category on its own before its image download, so a download
                    // failure does not undo the database change.
                    PTDB.SaveChanges();

                    #region Image save
                    try
                    {
                        // A download is tried only when both the image file name and its URL are
                        // non-empty.
                        if (!string.IsNullOrEmpty(category.CategoryImage) && !string.IsNullOrEmpty(imageUrl))
                        {
                            bool exists = Directory.Exists(Path.Combine(ApplicationVariables.ApplicationPath, "Images\\Categories"));
                            if (!exists)
                                Directory.CreateDirectory(Path.Combine(ApplicationVariables.ApplicationPath, "Images\\Categories"));

                            string imageFolder = Path.GetFullPath(Path.Combine(ApplicationVariables.ApplicationPath, "Images\\Categories"));
                            // A file name that escapes the folder makes this throw, and the inner
                            // catch below handles it like any other download failure.
                            string imagePath = GetImagePathInFolder(imageFolder, category.CategoryImage);

                            using (WebClient client = new WebClient())
                            {
                                client.DownloadFile(imageUrl, imagePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Image errors set the flag but are caught here, so the loop goes on with
                        // the next category.
                        saveError = true;
                        AppLog.Error("CategoryDAO", "SaveCategories(1)", "CategoryID: " + id, ex.ToString());
                    }
                    #endregion
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("CategoryDAO", "SaveCategories(2)", "Error in record - CategoryID: " + id + " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
                saveError = true;
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("CategoryDAO", "SaveCategories(3)", "Error in record - CategoryID: " + id + ", Error Message: " + ex.ToString(), "");
                saveError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("CategoryDAO", "SaveCategories(4)", "Error in record - CategoryID: " + id + ", Error Message: " + ex.ToString(), "");
                saveError = true;
            }
            catch (Exception ex)
            {
                saveError = true;
                AppLog.Error("CategoryDAO", "SaveCategories(5)", "Error in record - CategoryID: " + id + ", Error Message: " + ex.ToString(), "");
            }

            return saveError;
        }

        /// <summary>
        /// Joins the folder and file name and resolves the result to a full path, rejecting any
        /// result that falls outside the folder.
        /// </summary>
        private static string GetImagePathInFolder(string imageFolder, string fileName)
        {
            // The trailing separator stops a sibling folder such as "Categories2" from passing the
            // prefix check.
            string baseFolder = imageFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(baseFolder + fileName);
            // With folder C:\App\Images\Categories, "a.png" resolves to
            // C:\App\Images\Categories\a.png and passes, while "..\b.png" resolves to
            // C:\App\Images\b.png and throws.
            if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Image file name does not resolve inside the categories folder: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// Sets LastSyncDate on every "Category" row and returns true on success, including when no
        /// row matched; on an exception it logs and returns false.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool syncResult = false;
            try
            {
                IQueryable<SyncDetails> updateSyncTable = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "Category");

                foreach (SyncDetails updateSync in updateSyncTable)
                {
                    updateSync.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                syncResult = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("CategoryDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return syncResult;
        }
    }
}
