/*
 * Syncs user records into the local Users table through the PTDB context inherited from BaseDA,
 * and tracks the users' last sync date in the SyncDetails row named "Users". SaveUsers maps each
 * DTO to a Users entity and passes the password through SecurityHandler.Encrypt. It inserts or
 * updates and saves each user on its own, then downloads that user's image into the Images\Users
 * folder under the application path. Database errors stop the batch, while an image error is
 * logged and the loop goes on. SaveUsers returns true on failure, and UpdateSyncDateTime returns
 * true on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Core;
using TelreVo.DTO;
using TelreVo.Common;
using PTEntityModel;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.IO;
using System.Net;

namespace TelreVo.DAO
{
    /// <summary>
    /// Insert, Update User data To Database.
    /// </summary>
    public class UserDAO : BaseDA
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserDAO"/> class.
        /// </summary>
        public UserDAO()
        { }

        /// <summary>
        /// Get last sync datetime.
        /// </summary>
        /// <returns>Return Last sync datetime.</returns>
        public DateTime GetUserLastSyncDate()
        {
            // SingleOrDefault throws if more than one row is named "Users" and gives null if there
            // is none; a null row or date falls back to CoreHelper.DefaultDateTime, and nothing
            // here catches errors.
            var SyncDate = (from p in PTDB.SyncDetails where p.TableName == "Users" select p.LastSyncDate).SingleOrDefault();
            return SyncDate != null ? Convert.ToDateTime(SyncDate) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Insert/Update users records into dal.
        /// </summary>
        /// <param name="userData">User records.</param>
        /// <returns>Returns Sync status. true - failure, false - success.</returns>
        public bool SaveUsers(IList<UserDTO> userData)
        {
            // The existing ids are read once, outside the try, so a failure here goes to the
            // caller instead of being logged.
            var userIds = PTDB.Users.Select(m => m.UserId).ToArray();
            int userId = 0; //Used on catch block 
            // Holds the image source address for the current user, taken from the DTO at the same
            // position.
            string url = string.Empty;
            Users user = null;
            bool hasErrors = false;
            try
            {
                // ToList runs the mapping and the encryption right away, inside the try; if it
                // fails, the log shows UserID 0.
                IList<Users> lstUsers = userData.Select(dto => new Users()
                {
                    UserId = dto.userId,
                    FirstName = dto.firstName,
                    LastName = dto.lastName,
                    DepartmentId = dto.departmentId,
                    NameOnReceipt = dto.nameOnReceipt,
                    UserGroupId = (int)dto.posUgId,
                    SSN = dto.sSN,
                    PinCode = dto.pinCode,
                    CardNumber = dto.cardNumber,
                    Position = dto.position,
                    Address = dto.address,
                    ZipCode = dto.zip,
                    PhoneNumber = dto.phoneNumber,
                    Location = dto.location,
                    Email = dto.email,
                    Url = dto.url,
                    UserImage = dto.userImage,
                    UserName = dto.userName,
                    Password = SecurityHandler.Encrypt(dto.password),
                    IsActive = dto.isActive,
                    IsDeleted = dto.isDeleted
                }).ToList();
                int index = 0;
                foreach (var tempUser in lstUsers)
                {
                    userId = tempUser.UserId;
                    // Select keeps the order of userData, so userData[index] is the DTO that
                    // produced tempUser; index is read before it is incremented.
                    url = userData[index].userImageUrl;
                    index = index + 1;
                    if (!userIds.Contains(tempUser.UserId))
                    {
                        PTDB.Users.Add(tempUser);
                    }
                    else
                    {
                        // Overwrites every column of the tracked row, including the password
                        // already encrypted during mapping.
                        user = PTDB.Users.Where(m => m.UserId == tempUser.UserId).FirstOrDefault();
                        if (user != null)
                        {
                            user.UserId = tempUser.UserId;
                            user.DepartmentId = tempUser.DepartmentId;
                            user.FirstName = tempUser.FirstName;
                            user.LastName = tempUser.LastName;
                            user.NameOnReceipt = tempUser.NameOnReceipt;
                            user.UserGroupId = tempUser.UserGroupId;
                            user.SSN = tempUser.SSN;
                            user.PinCode = tempUser.PinCode;
                            user.CardNumber = tempUser.CardNumber;
                            user.Position = tempUser.Position;
                            user.Address = tempUser.Address;
                            user.ZipCode = tempUser.ZipCode;
                            user.PhoneNumber = tempUser.PhoneNumber;
                            user.Location = tempUser.Location;
                            user.Email = tempUser.Email;
                            user.Url = tempUser.Url;
                            user.UserImage = tempUser.UserImage;
                            user.UserName = tempUser.UserName;
                            user.Password = tempUser.Password;
                            user.IsActive = tempUser.IsActive;
                            user.IsDeleted = tempUser.IsDeleted;
                        }
                    }
                    // The user row is committed before the image step, so an image failure does
                    // not undo it.
                    PTDB.SaveChanges();
                    // An image error is caught here, so it marks the batch as failed but lets the
                    // remaining users go on; database errors go to the outer catches and stop the
                    // loop.
                    try
                    {
                        // We need to handle one special case that wee need to identify whether the user image is empty or not.
                        if (!string.IsNullOrEmpty(tempUser.UserImage) && !string.IsNullOrEmpty(url))
                        {
                            if (!Directory.Exists(Path.Combine(ApplicationVariables.ApplicationPath, "Images\\Users")))
                                Directory.CreateDirectory(Path.Combine(ApplicationVariables.ApplicationPath, "Images\\Users"));
                            // The folder path ends with exactly one separator, so the prefix check
                            // at 362 cannot match a sibling folder such as "Users2".
                            string userImageFolder = Path.GetFullPath(Path.Combine(ApplicationVariables.ApplicationPath, "Images\\Users"))
                                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            // GetFullPath resolves ".." segments. For example, "..\a.png" resolves
                            // to Images\a.png, fails the prefix check and throws, and the catch at
                            // 370 logs it.
                            string userImagePath = Path.GetFullPath(Path.Combine(userImageFolder, tempUser.UserImage));
                            if (!userImagePath.StartsWith(userImageFolder, StringComparison.OrdinalIgnoreCase))
                                throw new InvalidOperationException("User image name '" + tempUser.UserImage + "' does not resolve to a file in the user images folder.");
                            using (WebClient webClient = new WebClient())
                            {
                                // Writes the download to userImagePath and replaces any file
                                // already there with that name.
                                webClient.DownloadFile(url, userImagePath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        hasErrors = true;
                        AppLog.Error("UserDAO", "SaveUsers(1)", "Error in record - UserID: " + userId + ", Error Message: " + ex.ToString(), "");
                    }
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("UserDAO", "SaveUsers(2)", "Error in record - UserID: " + userId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                // Reaching any outer catch ends the loop, so users after the failing one are not
                // saved.
                hasErrors = true;
            }
            catch (UpdateException updateExp)
            {
                AppLog.Error("UserDAO", "SaveUsers(3)", "Error in record - UserID: " + userId + ", Error Message: " + updateExp.ToString(), "");
                hasErrors = true;
            }
            catch (DbUpdateException dbUpdateExp)
            {
                AppLog.Error("UserDAO", "SaveUsers(4)", "Error in record - UserID: " + userId + ", Error Message: " + dbUpdateExp.ToString(), "");
                hasErrors = true;
            }
            catch (Exception ex)
            {
                hasErrors = true;
                AppLog.Error("UserDAO", "SaveUsers(5)", "Error in record - UserID: " + userId + ", Error Message: " + ex.ToString(), "");
            }
            return hasErrors;
        }

        /// <summary>
        /// Updates SyncDetail table with LastSyncDate.
        /// </summary>
        /// <param name="updateSyncDate">Sync Date Value.</param>
        /// <returns>Return Sync Status - Success/Failure.</returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool result = false;
            try
            {
                var syncDetails = from SyncDetails in PTDB.SyncDetails
                                  where SyncDetails.TableName == "Users"
                                  select SyncDetails;
                // Every row named "Users" gets the same date; with no such row, the method still
                // returns true.
                foreach (var SyncDetails in syncDetails)
                {
                    SyncDetails.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                result = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("UserDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return result;
        }
    }
}
