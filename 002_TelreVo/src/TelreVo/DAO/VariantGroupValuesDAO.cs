using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelreVo.DAO
{/// <summary>
/// Data Access Object class for VariantGroupVales
/// </summary>
    public class VariantGroupValuesDAO : BaseDA
    {
        /// <summary>
        /// Method to get the last VariantGroupValue's SyncDate from the Sync Details Table
        /// </summary>
        /// <returns>DateTime object</returns>
        public DateTime GetVariantLastSyncDate()
        {
            var lastSyncDate = (from p in PTDB.SyncDetails
                                where p.TableName == "VariantGroupValues"
                                select p.LastSyncDate).SingleOrDefault();


            if (lastSyncDate.HasValue)
            {
                return Convert.ToDateTime(lastSyncDate).AddMinutes(-2);
            }
            else
            {
                return CoreHelper.DefaultDateTime;
            }
        }

        /// <summary>
        /// This method adds new variant Groups or updates any existing variant Groups as per the server sync data
        /// </summary>
        /// <param name="variantData">List of variant Groups data received from the server</param>
        /// <returns>True if failed, false if successful</returns>
        public bool SaveVariantGroupValues(IList<VariantGroupValueDTO> variantData)
        {
            VariantGroupValues variant = null;
            int currentStatusCodeTest = 0;
            bool transactionFailed = false;
            var currIDs = (from m in PTDB.VariantGroupValues select m.VariantValueId).ToArray();

            try
            {
                var listVariantGroups = (from variant1 in variantData
                                         select new VariantGroupValues
                                         {
                                             VariantValueId = variant1.variantValueId,
                                             VariantValue = variant1.variantValue,
                                             VariantGroupId = variant1.variantGroupId,
                                             IsActive = variant1.isActive,
                                             IsDeleted = variant1.isDeleted
                                         }).ToList();

                foreach (VariantGroupValues variant1 in listVariantGroups)
                {
                    currentStatusCodeTest = variant1.VariantValueId;
                    if (!currIDs.Contains(variant1.VariantValueId))
                    {
                        PTDB.VariantGroupValues.Add(variant1);
                    }
                    else
                    {
                        variant = (from m in PTDB.VariantGroupValues where m.VariantValueId == variant1.VariantValueId select m).FirstOrDefault();

                        if (variant != null)
                        {
                            variant.VariantValueId = variant1.VariantValueId;
                            variant.VariantValue = variant1.VariantValue;
                            variant.VariantGroupId = variant1.VariantGroupId;
                            variant.IsActive = variant1.IsActive;
                            variant.IsDeleted = variant1.IsDeleted;

                        }
                    }
                    PTDB.SaveChanges();
                }
            }

            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(1)", "Error in record - VariantValueID: " + currentStatusCodeTest + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                transactionFailed = true;
            }

            catch (System.Data.Entity.Core.UpdateException dbu)
            {
                AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(2)", "Error in record - VariantValueID: " + currentStatusCodeTest + ", Error Message: " + dbu.ToString(), "");
                transactionFailed = true;
            }

            catch (System.Data.Entity.Infrastructure.DbUpdateException dbu)
            {
                AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(3)", "Error in record - VariantValueID: " + currentStatusCodeTest + ", Error Message: " + dbu.ToString(), "");
                transactionFailed = true;
            }

            catch (Exception e)
            {
                transactionFailed = true;
                AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(4)", "Error in record - VariantValueID: " + currentStatusCodeTest + ", Error Message: " + e.ToString(), "");
            }

            return transactionFailed;
        }

        /// <summary>
        ///  This method updates the Last Variant Group Values SyncDate field in the SyncDetails
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns>Boolean</returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnValue = false;

            try
            {
                var Syncdetail = from a in PTDB.SyncDetails
                                 where a.TableName == "VariantGroupValues"
                                 select a;

                foreach (SyncDetails detail in Syncdetail)
                {
                    detail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();

                returnValue = true;
            }

            catch (Exception e)
            {
                AppLog.Error("VariantGroupValuesDAO", "UpdateSyncDateTime", e.ToString(), "");
            }

            return returnValue;
        }
    }
}
