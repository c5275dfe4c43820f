using System.Linq;
using PTEntityModel;
using System;
using TelreVo.DTO;
using System.Collections.Generic;
using TelreVo.Common;

namespace TelreVo.DAO
{
    public class ConnectedProductsDAO : BaseDA
    {
        public DateTime GetConnectedProductsLastSyncDate()
        {
            var sDateTime = PTDB.SyncDetails.Where(p => p.TableName == "ConnectedProducts").Select(p => p.LastSyncDate).SingleOrDefault();

            return sDateTime != null ? Convert.ToDateTime(sDateTime) : CoreHelper.DefaultDateTime;

        }

        public bool SaveConnectedProducts(IList<ConnectedProductsDTO> posdetailData)
        {
            var cpAry = PTDB.ConnectedProductsDetails.Select(m => m.Id).ToArray();
            int id = 0;

            bool isError = false;
            try
            {
                var cpDetailsData = (from posdetail in posdetailData
                                     select new ConnectedProductsDetails()
                                     {
                                         Id = posdetail.id,
                                         ProductId = posdetail.productId,
                                         ConnectedProductId = posdetail.connectedProductId,
                                         IsPerUnit = posdetail.isPerUnit,
                                         IsForce = posdetail.isForce,
                                         IsEditable = posdetail.isEditable,
                                         IsDeleted = posdetail.isDeleted,
                                         CreatedAt = posdetail.createdAt,
                                         UpdatedAt = posdetail.updatedAt
                                     }).ToList();

                foreach (var pos in cpDetailsData)
                {
                    id = pos.Id;
                    if (!cpAry.Contains(pos.Id))
                    {
                        PTDB.ConnectedProductsDetails.Add(pos);
                        PTDB.SaveChanges();
                    }
                    else
                    {
                        var posdetailEntity = PTDB.ConnectedProductsDetails.Where(m => m.Id == pos.Id).FirstOrDefault();
                        if (posdetailEntity != null)
                        {
                            posdetailEntity.Id = pos.Id;
                            posdetailEntity.ProductId = pos.ProductId;
                            posdetailEntity.ConnectedProductId = pos.ConnectedProductId;
                            posdetailEntity.IsPerUnit = pos.IsPerUnit;
                            posdetailEntity.IsForce = pos.IsForce;
                            posdetailEntity.IsEditable = pos.IsEditable;
                            posdetailEntity.IsDeleted = pos.IsDeleted;
                            posdetailEntity.CreatedAt = pos.CreatedAt;
                            posdetailEntity.UpdatedAt = pos.UpdatedAt;
                            posdetailEntity.CreatedBy = pos.CreatedBy;
                            posdetailEntity.UpdatedBy = pos.UpdatedBy;
                        }
                        PTDB.SaveChanges();
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                foreach (var validationErrors in ex.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(1)", "Error in record - ID: " + id + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isError = true;
            }
            catch (System.Data.Entity.Core.UpdateException uev)
            {
                AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(2)", "Error in record - ID: " + id + ", Error Message: " + uev.ToString(), "");
                isError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException e)
            {
                AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(3)", "Error in record - ID: " + id + ", Error Message: " + e.ToString(), "");
                isError = true;
            }
            catch (Exception ex1)
            {
                isError = true;
                AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(4)", "Error in record - ID: " + id + ", Error Message: " + ex1.ToString(), "");
            }
            return isError;
        }

        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool result = false;
            try
            {
                var sDateTime = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "ConnectedProducts");
                foreach (SyncDetails row in sDateTime)
                {
                    row.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                result = true;
            }
            catch (Exception Ex)
            {
                AppLog.Error("ConnectedProductsDAO", "UpdateSyncDateTime", Ex.ToString(), "");

            }
            return result;
        }
    }
}
