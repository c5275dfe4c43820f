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

        public DateTime GetCampaignsLastSyncDate()
        {
            DateTime? brands = PTDB.SyncDetails.Where(p => p.TableName == "CampaignDiscount").Select(p => p.LastSyncDate).SingleOrDefault();
            return brands != null ? Convert.ToDateTime(brands).AddMinutes(-2) : CoreHelper.DefaultDateTime;
        }

        public bool SaveCampaigns(IList<CampaignsDTO> departmentData)
        {
            int id = -1;

            using (BaseDA da = new BaseDA())
            {
                bool saveError = false;
                var campaignData = new List<CampaignDiscount>();
                var compaignDetailsData = new List<CampaignDiscountDetails>();
                
                try
                {
                    PTDB.Configuration.AutoDetectChangesEnabled = false;
                    foreach (var item in departmentData)
                    {
                        var compaignDB = da.PTDB.CampaignDiscount.Where(m => m.CampaignDiscountId == item.campaignId).FirstOrDefault();
                        id = item.campaignId;

                        #region CampaignDiscount
                        if (compaignDB == null)
                        {
                            var compaignData = new CampaignDiscount();
                            compaignData.CampaignDiscountId = item.campaignId;
                            compaignData.EndAt = item.endAt;
                            compaignData.Name = item.name;
                            compaignData.StartAt = item.startAt;
                            compaignData.IsActive = item.isActive;
                            compaignData.IsDeleted = item.isDeleted;
                            compaignData.CreatedAt = item.createdAt;
                            compaignData.UpdatedAt = item.updatedAt;

                            da.PTDB.CampaignDiscount.Add(compaignData);
                            da.PTDB.SaveChanges();
                            campaignData.Add(compaignData);

                            id = compaignData.CampaignDiscountId;
                        }
                        else
                        {                                
                            compaignDB.EndAt = item.endAt;
                            compaignDB.Name = item.name;
                            compaignDB.StartAt = item.startAt;
                            compaignDB.IsActive = item.isActive;
                            compaignDB.IsDeleted = item.isDeleted;
                            compaignDB.CreatedAt = item.createdAt;
                            compaignDB.UpdatedAt = item.updatedAt;

                            campaignData.Add(compaignDB);
                        }
                        #endregion

                        #region Existing CampaignDiscountDetails
                        if (compaignDB != null)
                        {
                            //Deleting the existing old records
                            var _detailsDataDB = da.PTDB.CampaignDiscountDetails.Where(m => m.CampaignDiscountId == compaignDB.CampaignDiscountId);
                            da.PTDB.CampaignDiscountDetails.RemoveRange(_detailsDataDB);
                        }
                        #endregion

                        #region New CampaignDiscountDetails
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
                            compaignDetailsData.Add(campDiscDetails);
                        }
                        #endregion
                        da.PTDB.SaveChanges();
                    }
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                {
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
