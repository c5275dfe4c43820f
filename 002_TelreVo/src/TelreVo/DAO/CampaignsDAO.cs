/*
 * Pulls campaign records from a list of DTOs into the CampaignDiscount and CampaignDiscountDetails
 * tables and tracks when campaigns were last synced. A caller reads the last sync time from the
 * SyncDetails row named "CampaignDiscount", passes the fetched campaigns to SaveCampaigns, and
 * then records the new time with UpdateSyncDateTime. SaveCampaigns inserts or updates each
 * campaign by id and replaces all of its detail rows. It commits once per campaign, so an error
 * stops the loop but leaves earlier campaigns saved.
 */
using System;
using System.Collections.Generic;
using TelreVo.Common;
using PTEntityModel;
using System.Linq;
using TelreVo.DTO;

namespace TelreVo.DAO
{
    public class CampaignsDAO : BaseDA
    {
        public TelreVoClass _syncClass = new TelreVoClass();

        public CampaignsDAO()
            : base()
        {

        }

        /// <summary>
        /// SingleOrDefault gives null when no "CampaignDiscount" row exists, which falls back to
        /// CoreHelper.DefaultDateTime, and it throws if there is more than one such row. A stored
        /// 10:30:00 comes back as 10:28:00, two minutes earlier.
        /// </summary>
        public DateTime GetCampaignsLastSyncDate()
        {
            DateTime? syncDate = PTDB.SyncDetails.Where(p => p.TableName == "CampaignDiscount").Select(p => p.LastSyncDate).SingleOrDefault();
            return syncDate != null ? Convert.ToDateTime(syncDate).AddMinutes(-2) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Returns true when any error was caught and false on full success, the opposite sense to
        /// UpdateSyncDateTime. The catch blocks do not rethrow, so every failure is reported only
        /// through this flag and the log.
        /// </summary>
        public bool SaveCampaigns(IList<CampaignsDTO> campaignsData)
        {
            // Holds the id of the campaign being processed so each error log names the record that
            // failed.
            int id = -1;

            using (BaseDA da = new BaseDA())
            {
                bool saveError = false;
                var campaignData = new List<CampaignDiscount>();
                var campaignDetailsData = new List<CampaignDiscountDetails>();
                
                try
                {
                    // Change detection stays off for the whole loop and is turned back on at the
                    // end, on both the success and the error paths.
                    PTDB.Configuration.AutoDetectChangesEnabled = false;
                    foreach (var item in campaignsData)
                    {
                        var campaignDB = da.PTDB.CampaignDiscount.Where(m => m.CampaignDiscountId == item.campaignId).FirstOrDefault();
                        id = item.campaignId;

                        #region CampaignDiscount
                        // A new campaign is saved at once, before its details are added, so its
                        // row exists when the detail rows that point to it are written.
                        if (campaignDB == null)
                        {
                            var newCampaign = new CampaignDiscount();
                            newCampaign.CampaignDiscountId = item.campaignId;
                            newCampaign.EndAt = item.endAt;
                            newCampaign.Name = item.name;
                            newCampaign.StartAt = item.startAt;
                            newCampaign.IsActive = item.isActive;
                            newCampaign.IsDeleted = item.isDeleted;
                            newCampaign.CreatedAt = item.createdAt;
                            newCampaign.UpdatedAt = item.updatedAt;

                            da.PTDB.CampaignDiscount.Add(newCampaign);
                            da.PTDB.SaveChanges();
                            campaignData.Add(newCampaign);

                            id = newCampaign.CampaignDiscountId;
                        }
                        else
                        {                                
                            // Changes to an existing tracked campaign are not saved here; they go
                            // out with the SaveChanges at the end of this iteration.
                            campaignDB.EndAt = item.endAt;
                            campaignDB.Name = item.name;
                            campaignDB.StartAt = item.startAt;
                            campaignDB.IsActive = item.isActive;
                            campaignDB.IsDeleted = item.isDeleted;
                            campaignDB.CreatedAt = item.createdAt;
                            campaignDB.UpdatedAt = item.updatedAt;

                            campaignData.Add(campaignDB);
                        }
                        #endregion

                        #region Existing CampaignDiscountDetails
                        // Only a campaign that already existed can have old detail rows, so the
                        // details are fully replaced rather than merged: old rows are removed and
                        // every incoming detail is re-added.
                        if (campaignDB != null)
                        {
                            //Deleting the existing old records
                            var _detailsDataDB = da.PTDB.CampaignDiscountDetails.Where(m => m.CampaignDiscountId == campaignDB.CampaignDiscountId);
                            da.PTDB.CampaignDiscountDetails.RemoveRange(_detailsDataDB);
                        }
                        #endregion

                        #region New CampaignDiscountDetails
                        // A null campaign_product_details throws in this foreach, and the general
                        // Exception catch handles it, ending the loop.
                        foreach (var itemDetails in item.campaign_product_details)
                        {
                            var campDiscDetails = new CampaignDiscountDetails();
                            campDiscDetails.CampaignDiscountId = item.campaignId;
                            campDiscDetails.IsTakeaway = itemDetails.isTakeaway;
                            campDiscDetails.ProductId = itemDetails.productId;
                            campDiscDetails.SpecialProductPriceExclVat = itemDetails.productPriceExclVat;
                            campDiscDetails.SpecialProductPriceInclVat = itemDetails.productPriceInclVat;
                            campDiscDetails.SpecialTaProductPriceInclVat = itemDetails.takeawayPriceInclVat;
                            campDiscDetails.SpecialTaProductPriceExclVat = itemDetails.takeawayPriceExclVat;
                            campDiscDetails.TakeawayVatrateMultiplier = itemDetails.takeawayVatrateMultiplier;
                            campDiscDetails.TakeawayVatratePercent = itemDetails.takeawayVatratePercent;
                            campDiscDetails.VatrateMultiplier = itemDetails.vatrateMultiplier;
                            campDiscDetails.VatratePercent = itemDetails.vatratePercent;

                            da.PTDB.CampaignDiscountDetails.Add(campDiscDetails);
                            campaignDetailsData.Add(campDiscDetails);
                        }
                        #endregion
                        // One commit per campaign saves the field updates, detail removals and
                        // detail inserts together; campaigns committed before a failing one stay
                        // in the database.
                        da.PTDB.SaveChanges();
                    }
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                {
                    // Logs one line for each invalid property of each rejected entity, all tagged
                    // with the current campaign id.
                    foreach (var eve in ex.EntityValidationErrors)
                    {
                        foreach (var ve in eve.ValidationErrors)
                        {
                            AppLog.Error("CampaignsDAO", "SaveCampaigns(1)", "Error in record - SaveCampaigns: " + id + ", == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                        }
                    }
                    saveError = true;
                }
                catch (System.Data.Entity.Core.UpdateException ex)
                {
                    AppLog.Error("CampaignsDAO", "SaveCampaigns(2)", "Error in record - SaveCampaigns: " + id + ", error message : " + ex.ToString(), "");
                    saveError = true;
                }
                catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
                {
                    AppLog.Error("CampaignsDAO", "SaveCampaigns(3)", "Error in record - SaveCampaigns: " + id + ", error message : " + ex.ToString(), "");
                    saveError = true;
                }
                catch (Exception ex)
                {
                    saveError = true;
                    AppLog.Error("CampaignsDAO", "SaveCampaigns(4)", "Error in record - SaveCampaigns: " + id + ", error message : " + ex.ToString(), "");
                }
                PTDB.Configuration.AutoDetectChangesEnabled = true;
                return saveError;
            }
        }

        /// <summary>
        /// Sets LastSyncDate on every "CampaignDiscount" row and returns true on success. If no
        /// such row exists, nothing changes and the result is still true.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool syncResult = false;
            try
            {
                IQueryable<SyncDetails> updateSyncTable = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "CampaignDiscount");

                foreach (SyncDetails updateSync in updateSyncTable)
                {
                    updateSync.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                syncResult = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("CampaignsDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return syncResult;
        }
    }
}
