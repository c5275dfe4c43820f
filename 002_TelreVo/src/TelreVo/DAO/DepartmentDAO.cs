/*
 * Writes department data into the DepartmentDetails table through the BaseDA context and tracks
 * when departments were last synced in the SyncDetails row whose TableName is "DepartmentDetails".
 * GetDepartmentLastSyncDate reads that timestamp, the two save methods insert or update
 * departments from DTOs, and UpdateSyncDateTime stores a new timestamp. SaveDepartmentInfo handles
 * one department, marks it as the current one and downloads its image. SaveDepartments handles a
 * list and marks new rows as not current. Each method opens and disposes its own BaseDA, so calls
 * share nothing but the database. The save methods return true on failure, while
 * UpdateSyncDateTime returns true on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.DTO;
using PTEntityModel;
using System.Data;
using System.Net;
using System.IO;
using TelreVo.Common;

namespace TelreVo.DAO
{
    public class DepartmentDAO
    {        
        /// <summary>
        /// Returns the stored sync timestamp. If no row matches or its date is null, it returns
        /// CoreHelper.DefaultDateTime instead. SingleOrDefault throws if more than one SyncDetails
        /// row has this table name, and that exception is not caught here.
        /// </summary>
        public DateTime GetDepartmentLastSyncDate()
        {
            using (BaseDA baseDA = new BaseDA())
            {                
                DateTime? syncDate = baseDA.PTDB.SyncDetails.Where(p => p.TableName == "DepartmentDetails").Select(p => p.LastSyncDate).SingleOrDefault();
                return syncDate.HasValue ? Convert.ToDateTime(syncDate) : CoreHelper.DefaultDateTime;
            }
        }

        /// <summary>
        /// Inserts or updates one department and then fetches its image. The result is true when an
        /// error was logged. When updatedStatus is false nothing is touched and false is returned.
        /// </summary>
        public bool SaveDepartmentInfo(DepartmentDTO departmentData)
        {
            DepartmentDetails departmentDetails = null;
            bool isTransactionError = false;
            // Copied from the DTO before any database work so that every catch block below can log
            // which department failed.
            int? departmentId = 0;
            try
            {
                departmentId = departmentData.departmentId;
                if (departmentData.updatedStatus)
                {
                    using (BaseDA baseDA = new BaseDA())
                    {
                        // Snapshot of every existing key, used only to choose between insert and
                        // update for this one DTO.
                        int[] recordIDArray =  baseDA.PTDB.DepartmentDetails.Select(m => m.DepartmentId).ToArray();

                        {
                            // Built from the DTO whether it ends up inserted or only used as the
                            // source of values for an existing row. IsCurrentDepartment is always
                            // set to true here.
                            DepartmentDetails department = new DepartmentDetails()
                            {

                                DepartmentId = departmentData.departmentId,
                                DepartmentName = departmentData.departmentName,
                                CompanyName = departmentData.companyName,
                                Type = departmentData.type,
                                OrgNumber = departmentData.companyNumber,
                                Address = departmentData.address,
                                ZipCode = departmentData.zip,
                                Location = departmentData.location,
                                PhoneNumber = departmentData.phoneNumber,
                                Email = departmentData.email,
                                Url = departmentData.url,
                                DepartmentImage = departmentData.departmentImage,
                                IsActive = departmentData.isActive,
                                IsDeleted = departmentData.isDeleted,
                                IsCurrentDepartment = true
                            };
                            // The URL is never saved to the database; it is only the download
                            // source for the image file further down.
                            string departmentImageUrl = departmentData.departmentImageUrl;//Web Uri
                            if (!recordIDArray.Contains(department.DepartmentId))
                                baseDA.PTDB.DepartmentDetails.Add(department);
                            else
                            {
                                // Reloads the tracked row to copy the new values onto it. If the
                                // row was removed after the ID snapshot, the null check skips the
                                // update and SaveChanges writes nothing for it.
                                departmentDetails = baseDA.PTDB.DepartmentDetails.Where(m => m.DepartmentId == department.DepartmentId).FirstOrDefault();
                                if (departmentDetails != null)
                                {
                                    departmentDetails.DepartmentId = department.DepartmentId;
                                    departmentDetails.DepartmentName = department.DepartmentName;
                                    departmentDetails.CompanyName = department.CompanyName;
                                    departmentDetails.OrgNumber = department.OrgNumber;
                                    departmentDetails.Type = department.Type;
                                    departmentDetails.Address = department.Address;
                                    departmentDetails.ZipCode = department.ZipCode;

                                    departmentDetails.Location = department.Location;
                                    departmentDetails.PhoneNumber = department.PhoneNumber;
                                    departmentDetails.Email = department.Email;
                                    departmentDetails.Url = department.Url;
                                    departmentDetails.DepartmentImage = department.DepartmentImage;
                                    departmentDetails.IsActive = department.IsActive;
                                    departmentDetails.IsDeleted = department.IsDeleted;
                                    departmentDetails.IsCurrentDepartment = true;
                                }
                            }
                            // Commits before the image is fetched. A failed download therefore
                            // leaves the database change in place but still makes the method
                            // return true.
                            baseDA.PTDB.SaveChanges();

                            //Get image
                            try
                            {
                                // A download is tried only when both the stored file name and the
                                // web URL are non-empty.
                                if (!string.IsNullOrEmpty(department.DepartmentImage) && !string.IsNullOrEmpty(departmentImageUrl))
                                {
                                    bool doesIMGDirectoryExists = Directory.Exists(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Department"));
                                    if (!doesIMGDirectoryExists)
                                        Directory.CreateDirectory(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Department"));
                                    // Both paths are made absolute so the containment check
                                    // compares normalized paths. For example, a DepartmentImage of
                                    // "..\a.png" resolves to Images\a.png. That path lacks the
                                    // "Images\Department\" prefix, so the method throws; the catch
                                    // below logs it and no file is written.
                                    string imageFolder = Path.GetFullPath(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Department"));
                                    string imagePath = Path.GetFullPath(Path.Combine(imageFolder, department.DepartmentImage));
                                    // The trailing separator stops a sibling folder such as
                                    // Images\Department2 from passing the prefix test. The
                                    // comparison ignores case.
                                    string imageFolderPrefix = imageFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                    if (!imagePath.StartsWith(imageFolderPrefix, StringComparison.OrdinalIgnoreCase))
                                        throw new InvalidOperationException("Department image name resolves outside the image folder: " + department.DepartmentImage);
                                    using (WebClient client = new WebClient())
                                        client.DownloadFile(departmentImageUrl, imagePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catching here keeps download and path errors out of the outer
                                // handlers, which are meant for database errors. The record saved
                                // above stays committed.
                                isTransactionError = true;
                                AppLog.Error("DepartmentDAO", "SaveDepartmentInfo(1)", "Error in record - DepartmentID: " + departmentId + ", Error Message: " + ex.ToString(), "");
                            }
                        }
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                // Each failing property is logged as its own entry together with the department
                // ID.
                foreach (var eve in e.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("DepartmentDAO", "SaveDepartmentInfo(2)", "Error in record - DepartmentID: " + departmentId + ", == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
                isTransactionError = true;
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("DepartmentDAO", "SaveDepartmentInfo(3)", "Error in record - DepartmentID: " + departmentId + ", Error Message: " + ex.ToString(), "");
                isTransactionError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("DepartmentDAO", "SaveDepartmentInfo(4)", "Error in record - DepartmentID: " + departmentId + ", Error Message: " + ex.ToString(), "");
                isTransactionError = true;
            }
            catch (Exception ex)
            {
                isTransactionError = true;
                AppLog.Error("DepartmentDAO", "SaveDepartmentInfo(5)", "Error in record - DepartmentID: " + departmentId + ", Error Message: " + ex.ToString(), "");
            }
            // True means at least one step failed and was logged.
            return isTransactionError;
        }
        /// <summary>
        /// Inserts or updates every DTO in the list. New rows get IsCurrentDepartment = false.
        /// Existing rows keep their current flag and key, because the update branch never assigns
        /// them.
        /// </summary>
        public bool SaveDepartments(IList<DepartmentDTO> departmentData)
        {
            using (BaseDA baseDA = new BaseDA())
            {
                bool isTransactionError = false;
                int? departmentId = 0;
                // Runs outside the try block, so a failure while reading the existing IDs goes to
                // the caller instead of the log. The array is also not refreshed after an Add. A
                // second DTO carrying the same new ID is therefore added again rather than
                // updated.
                int[] recordIDArray = baseDA.PTDB.DepartmentDetails.Select(m => m.DepartmentId).ToArray();
                DepartmentDetails departmentDetails = null;
                try
                {
                            // All DTOs are projected before any write. A null list throws here and
                            // is handled by the general catch, so it is logged and true is
                            // returned.
                            List<DepartmentDetails> newStoreList = departmentData.Select(department => new DepartmentDetails()
                            {
                                DepartmentId = department.departmentId,
                                DepartmentName = department.departmentName,
                                CompanyName = department.companyName,
                                Type = department.type,
                                OrgNumber = department.companyNumber,
                                Address = department.address,
                                ZipCode = department.zip,
                                Location = department.location,
                                PhoneNumber = department.phoneNumber,
                                Email = department.email,
                                Url = department.url,
                                DepartmentImage = department.departmentImage,
                                IsActive = department.isActive,
                                IsDeleted = department.isDeleted,
                                IsCurrentDepartment = false
                            }).ToList();

                            foreach (DepartmentDetails dept in newStoreList)
                            {
                                // Tracks the department being processed, so the final catch logs
                                // the ID that was in progress when the failure happened. It logs 0
                                // if the failure came before the loop.
                                departmentId = dept.DepartmentId;
                                if (!recordIDArray.Contains(dept.DepartmentId))
                                    baseDA.PTDB.DepartmentDetails.Add(dept);
                                else
                                {
                                    // Same reload-then-copy pattern as the single-department save.
                                    // A row missing from the context is skipped silently.
                                    departmentDetails = baseDA.PTDB.DepartmentDetails.Where(m => m.DepartmentId == dept.DepartmentId).FirstOrDefault();
                                    if (departmentDetails != null)
                                    {
                                        departmentDetails.DepartmentName = dept.DepartmentName;
                                        departmentDetails.CompanyName = dept.CompanyName;
                                        departmentDetails.Type = dept.Type;
                                        departmentDetails.OrgNumber = dept.OrgNumber;
                                        departmentDetails.Address = dept.Address;
                                        departmentDetails.ZipCode = dept.ZipCode;

                                        departmentDetails.Location = dept.Location;
                                        departmentDetails.PhoneNumber = dept.PhoneNumber;
                                        departmentDetails.Email = dept.Email;
                                        departmentDetails.Url = dept.Url;
                                        departmentDetails.DepartmentImage = dept.DepartmentImage;
                                        departmentDetails.IsActive = dept.IsActive;
                                        departmentDetails.IsDeleted = dept.IsDeleted;
                                    }
                                }                               
                                // Saves after each department. Rows saved before a failure stay
                                // committed, and the first exception ends the loop for the
                                // remaining DTOs.
                                baseDA.PTDB.SaveChanges();
                            }
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException e)
                {
                    foreach (var eve in e.EntityValidationErrors)
                    {
                        foreach (var ve in eve.ValidationErrors)
                        {
                            AppLog.Error("CustomerDAO", "SaveDepartments(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                        }
                    }
                    // Validation errors are logged per property. Any exception type ends with true
                    // being returned.
                    isTransactionError = true;
                }
                catch (System.Data.Entity.Core.UpdateException ex)
                {
                    AppLog.Error("CustomerDAO", "SaveDepartments(2)", ex.ToString(), "");
                    isTransactionError = true;
                }
                catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
                {
                    AppLog.Error("CustomerDAO", "SaveDepartments(3)", ex.ToString(), "");
                    isTransactionError = true;
                }
                catch (Exception ex)
                {
                    isTransactionError = true;
                    AppLog.Error("CustomerDAO", "SaveDepartments", "Error in record - CustomerID: " + departmentId + ", error message : " + ex.ToString(), "");
                }
                return isTransactionError;
            }
        }
        /// <summary>
        /// Writes the given timestamp to every SyncDetails row for DepartmentDetails. It returns
        /// true on success, which is the opposite sense to the save methods.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isTransactionSucceeded = false;
            try
            {
                using (BaseDA baseDA = new BaseDA())
                {
                    var records = baseDA.PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "DepartmentDetails");
                    // If no matching row exists, the loop does nothing. SaveChanges then succeeds
                    // with no changes and the method still reports success.
                    foreach (var record in records)
                    {
                        record.LastSyncDate = updateSyncDate;
                    }
                    baseDA.PTDB.SaveChanges();
                }
                // Set only after the using block has disposed the context, so an exception thrown
                // while saving or disposing leaves the result false.
                isTransactionSucceeded = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("DepartmentDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return isTransactionSucceeded;
        }
    }
}
