/*
 * Moves parked-order lines between the local database and a sync process. SaveParkedOrders writes
 * incoming lines into ServerParkedOrders inside one transaction and then purges paid and deleted
 * groups from both ServerParkedOrders and ParkedOrders. GetParkedOrder selects unsynced local
 * lines for one POS and applies a retry limit with a cool-down. The two
 * UpdateParkedOrderSyncStatus methods then record each send attempt, as a success or as another
 * failure, keyed by ParkedOrderUuid or by RowNumberUuid. GetParkedOrderLastSyncDate and
 * UpdateSyncDateTime read and write the single "ParkedOrder" row in SyncDetails, which marks the
 * point the last sync reached.
 */
using PTEntityModel;
using TelreVo.DTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TelreVo.Common;

namespace TelreVo.DAO
{
    /// <summary>
    /// Class         : ParkedOrderDAO
    /// code Module   : DB Access
    /// Description   : This class manages Data for Parked Orders
    /// </summary>
    public class ParkedOrderDAO : BaseDA
    {
        #region == Constructor ==
        /// <summary>
        /// Constructor
        /// </summary>
        public ParkedOrderDAO()
        {

        }
        #endregion

        #region == Return Last Sync Date Time ==
        /// <summary>
        /// Return Last Sync Date Time
        /// </summary>  
        /// <returns></returns>
        public DateTime GetParkedOrderLastSyncDate()
        {
            // SingleOrDefault gives null when no "ParkedOrder" row exists and throws when there is
            // more than one, so SyncDetails must hold at most one row for this table name.
            DateTime? parkedOrderSyncDate=PTDB.SyncDetails.Where(p=> p.TableName == "ParkedOrder").Select(p => p.LastSyncDate).SingleOrDefault();
           // A missing row falls back to CoreHelper.DefaultDateTime, so callers always get a
           // DateTime and never a null.
           return  (parkedOrderSyncDate != null) ? Convert.ToDateTime(parkedOrderSyncDate) : CoreHelper.DefaultDateTime;
        }
        #endregion

        #region == Save Parked Orders ==
        /// <summary>
        /// Add New Servver Parked Orders
        /// </summary>
        /// <param name="IList<ParkedOrderDTO> parkedOrdersData"></param>
        /// <returns>true if an error occurred</returns>
        public bool SaveParkedOrders(IList<ParkedOrderDTO> parkedOrdersData)
        {
            // Both key lists are taken from the incoming DTOs before anything is written. Paid
            // lines are grouped by rowNumberUuid and deleted lines by parkedOrderUuid. Distinct
            // makes each key's delete queries run once even when several lines share it.
            List<Guid> listTempOrderPaid = parkedOrdersData.Where(x=>x.isPaymentDone==true).Select(x => x.rowNumberUuid).Distinct().ToList();
            List<Guid> listTempOrderDeleted = parkedOrdersData.Where(x=>x.isDeleted==true).Select(x => x.parkedOrderUuid).Distinct().ToList();
            bool isError = false;

            // Every line in the batch gets the same UpdatedDateTime, taken from the local clock,
            // rather than the incoming updatedAt.
            DateTime currentDateTime = DateTime.Now;
            // baseDA is a separate data-access object from this instance. All writes below go
            // through its PTDB, so they belong to the transaction opened on that context.
            using (BaseDA baseDA = new BaseDA())
            {
                // The transaction spans the insert and every delete step. Each step calls
                // SaveChanges on its own, but nothing becomes permanent until Commit, and any
                // exception rolls all of it back.
                using (var dbTransaction = baseDA.PTDB.Database.BeginTransaction())
                {                
                    try
                    {
                        // Each DTO maps one-to-one onto a ServerParkedOrders row, with
                        // IsSyncSuccess forced to true. CustomerId comes from InsertCustomer,
                        // which runs through this object's PTDB rather than baseDA.PTDB.
                        // InsertCustomer returns null on any failure, so a line is then stored
                        // without a customer instead of failing the batch.
                        var parkedOrders = parkedOrdersData.Select(parkedOrder => new ServerParkedOrders
                        {
                            TableId = parkedOrder.tableId,
                            LineNumber = (byte)parkedOrder.lineNumber,
                            ProductId = parkedOrder.productId,
                            ProductName = parkedOrder.productName,
                            Comment = parkedOrder.comment,
                            Quantity = parkedOrder.quantity,
                            ProductPriceInclVat = parkedOrder.productPriceIncludingVat,
                            ProductPriceExclVat = parkedOrder.productPriceExcludingVat,
                            TotalProductPriceInclVat = parkedOrder.totalProductPriceIncludingVat,
                            TotalProductPriceExclVat = parkedOrder.totalProductPriceExcludingVat,
                            VatRateMultiplier = parkedOrder.vatrateMultiplier,
                            VatRatePercent = parkedOrder.vatratePercent,
                            TotalVatAmount = parkedOrder.totalVatAmount,
                            DiscountPercentage = parkedOrder.discountPercentage,
                            ProductDiscount = parkedOrder.productDiscount,
                            TotalProductDiscount = parkedOrder.totalProductDiscount,
                            PurchasePrice = parkedOrder.purchasePrice,
                            SubTotal = parkedOrder.subTotal,
                            ParkedOrderUuid = parkedOrder.parkedOrderUuid,
                            PosId = parkedOrder.posId,                            
                            CreatedBy = parkedOrder.createdBy,
                            CreatedDateTime = parkedOrder.createdAt,
                            UpdatedBy = parkedOrder.updatedBy,
                            UpdatedDateTime = currentDateTime,
                            IsTakeAway = parkedOrder.isTakeaway,
                            IsPriceChanged = parkedOrder.isPriceChanged,
                            IsLocked = parkedOrder.isLocked,
                            IsBonged = parkedOrder.isBonged,
                            IsSyncSuccess = true,
                            IsActive = parkedOrder.isActive,
                            IsDeleted = parkedOrder.isDeleted,
                            IsPaymentDone=parkedOrder.isPaymentDone,
                            NormalPriceInclVat = parkedOrder.normalPriceIncludingVat,
                            NormalPriceExclVat = parkedOrder.normalPriceExcludingVat,
                            TakeAwayPriceInclVat = parkedOrder.takeawayPriceIncludingVat,
                            TakeAwayPriceExclVat = parkedOrder.takeawayPriceExcludingVat,
                            RowNumberUuid = parkedOrder.rowNumberUuid,
                            CartIndexUuid = parkedOrder.cartIndexUuid,
                            IsCombo = parkedOrder.isCombo,
                            ComboParentProductId = parkedOrder.comboParentProductId,
                            OldProductPriceInclVat = parkedOrder.oldProductPriceInclVat,
                            OldProductPriceExclVat = parkedOrder.oldProductPriceExclVat,
                            SpecialProductPriceInclVat = parkedOrder.specialProductPriceInclVat,
                            SpecialProductPriceExclVat = parkedOrder.specialProductPriceExclVat,
                            IsCampaign = parkedOrder.isCampaign,
                            IsConnectedProduct = parkedOrder.isConnectedProduct,
                            HasConnectedProduct = parkedOrder.hasConnectedProduct,
                            IsPerUnit = parkedOrder.isPerUnit,
                            IsForce = parkedOrder.isForce,
                            IsEditable = parkedOrder.isEditable,
                            WeightUnit = parkedOrder.weightUnit,
                            CustomerId = parkedOrder.customer_info == null ? (int?)null : InsertCustomer(parkedOrder.customer_info)
                        }).ToList();
                       
                        // For an empty input list no rows are added and no deletes run. The empty
                        // transaction is still committed and the method returns false, meaning no
                        // error.
                        if (parkedOrders.Count > 0) 
                        {
                            baseDA.PTDB.ServerParkedOrders.AddRange(parkedOrders);
                            // The new rows are saved before the delete passes. The queries below
                            // therefore also see lines inserted by this same call.
                            baseDA.PTDB.SaveChanges();

                            //Delete Previous Parked Orders which are already exists in temp order
                            if (listTempOrderPaid != null && ( listTempOrderPaid.Count()>0))
                            {
                                // First pass over paid rows. It removes every ServerParkedOrders
                                // row whose RowNumberUuid is paid, including any just inserted
                                // above. For example, a batch with lines A (paid) and B (not paid)
                                // leaves only B's server row.
                                for (var i = 0; i < listTempOrderPaid.Count(); i++)
                                {
                                    Guid rowNumberUuid = listTempOrderPaid[i];
                                    var sameTempOrders = baseDA.PTDB.ServerParkedOrders.Where(m => m.RowNumberUuid == rowNumberUuid)?.ToList();
                                     if (sameTempOrders != null && sameTempOrders.Count()>0)
                                    {
                                        baseDA.PTDB.ServerParkedOrders.RemoveRange(sameTempOrders);
                                        // Each key's removal is saved at once inside the
                                        // transaction, so later queries in this method work on the
                                        // reduced table.
                                        baseDA.PTDB.SaveChanges();
                                    }                                   
                                }
                            }  
                            
                            // Second pass over the same paid keys. It clears the matching lines
                            // from the local ParkedOrders table, so paid lines are no longer
                            // offered by GetParkedOrder.
                            if (listTempOrderPaid != null && (listTempOrderPaid.Count()>0))
                            {
                                for (var i = 0; i < listTempOrderPaid.Count(); i++)
                                {
                                    Guid rowNumberUuid = listTempOrderPaid[i];
                                    var sameTempOrders = baseDA.PTDB.ParkedOrders.Where(m => m.RowNumberUuid == rowNumberUuid)?.ToList();
                                    if (sameTempOrders != null && sameTempOrders.Count() > 0)
                                    {
                                        baseDA.PTDB.ParkedOrders.RemoveRange(sameTempOrders);
                                        baseDA.PTDB.SaveChanges();
                                    }                                    
                                }
                            }

                            //Remove ServerParkedOrders which has different RowNumberUuid but ParkedOrderUuid is same.
                            if (listTempOrderDeleted != null && listTempOrderDeleted.Count() > 0)
                            {
                                // Deletion works per whole parked order, not per line. One line
                                // flagged isDeleted removes every ServerParkedOrders row that
                                // shares its ParkedOrderUuid, whatever its RowNumberUuid,
                                // including lines of that order inserted in this batch.
                                for (var i = 0; i < listTempOrderDeleted.Count(); i++)
                                {
                                    Guid parkedOrderUuid = listTempOrderDeleted[i];
                                    var sameTempOrders = baseDA.PTDB.ServerParkedOrders.Where(m => m.ParkedOrderUuid == parkedOrderUuid)?.ToList();
                                    if (sameTempOrders != null && sameTempOrders.Count() > 0)
                                    {
                                        baseDA.PTDB.ServerParkedOrders.RemoveRange(sameTempOrders);
                                        baseDA.PTDB.SaveChanges();
                                    }                                    
                                }
                            }

                            //Remove ParkedOrders which has different RowNumberUuid but ParkedOrderUuid is same.
                            if(listTempOrderDeleted!=null && listTempOrderDeleted.Count() > 0)
                            {
                                // Same ParkedOrderUuid purge applied to the local ParkedOrders
                                // table.
                                for (var i = 0; i < listTempOrderDeleted.Count(); i++)
                                {
                                    Guid parkedOrderUuid = listTempOrderDeleted[i];
                                    var sameTempOrders = baseDA.PTDB.ParkedOrders.Where(m => m.ParkedOrderUuid == parkedOrderUuid)?.ToList();
                                     if (sameTempOrders != null && sameTempOrders.Count() > 0)
                                    {
                                        baseDA.PTDB.ParkedOrders.RemoveRange(sameTempOrders);
                                        baseDA.PTDB.SaveChanges();
                                    }
                                }
                            }
                        }

                        // Reached only when the insert and all delete passes succeeded. isError
                        // stays false, so the method reports success.
                        dbTransaction.Commit();
                    }
                    catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                    {
                        // Entity validation failures are logged once per failing property, with
                        // its name and message, before the rollback.
                        foreach (var validationErrors in dbEx.EntityValidationErrors)
                        {
                            foreach (var validationError in validationErrors.ValidationErrors)
                            {
                                AppLog.Error("ParkedOrderDAO", "SaveParkedOrders(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                            }
                        }
                        // Rollback undoes the insert and any deletes already saved in this
                        // transaction. Returning true here tells the caller an error occurred.
                        dbTransaction.Rollback();
                        return true;
                    }
                    catch (System.Data.Entity.Core.UpdateException dbUE)
                    {
                        // Catch order matters. These handlers are checked from top to bottom, so
                        // the specific Entity Framework exceptions are logged under their own tags
                        // (2) and (3) before the general handler below.
                        AppLog.Error("ParkedOrderDAO", "SaveParkedOrders(2)", dbUE.ToString(), "");
                        dbTransaction.Rollback();
                        return true;
                    }
                    catch (System.Data.Entity.Infrastructure.DbUpdateException dbUE)
                    {
                        AppLog.Error("ParkedOrderDAO", "SaveParkedOrders(3)", dbUE.ToString(), "");
                        dbTransaction.Rollback();
                        return true;
                    }   
                    catch (Exception ex)
                    {
                        // The general handler also rolls back, but instead of returning it sets
                        // isError and leaves the using blocks, so the same true reaches the final
                        // return.
                        dbTransaction.Rollback();
                        isError = true;
                        AppLog.Error("ParkedOrderDAO", "SaveParkedOrders(4)", ex.ToString(), "");
                    }
                }
            }           
            // Returns true only when one of the handlers ran. Note the inverted meaning: false
            // means the batch was saved.
            return isError;
        }
        #endregion

        #region == Insert/Check Customer ==
        /// <summary>
        /// Insert/Check Customer Info
        /// </summary>
        /// <param name="CustomerDTO"></param>
        /// <returns>int?</returns>
        public int? InsertCustomer(CustomerDTO customerDTO)
        {
            // Finds or creates the local customer for a parked-order line and returns its local
            // CustomerId. It returns null for a null DTO or for any exception, so it never throws
            // to SaveParkedOrders.
            try
            {
                if(customerDTO!=null)
                {
                    // The customer is matched on CustomerUuid alone. If several rows share it,
                    // FirstOrDefault picks one, and no fields of an existing customer are updated
                    // from the DTO.
                    var customer = PTDB.Customers.Where(m => m.CustomerUuid == customerDTO.customerUuid).FirstOrDefault();
                    if(customer==null)
                    {
                        // A new customer copies the DTO fields and its server id goes into
                        // ServerCustomerId. It is marked as already synced with zero failed
                        // attempts, since the data came from the server side.
                        var customerNew = new Customers();
                        customerNew.ServerCustomerId = customerDTO.customerId;
                        customerNew.CustomerUuid = customerDTO.customerUuid;
                        customerNew.CustomerName = customerDTO.name;
                        customerNew.Address = customerDTO.address;
                        customerNew.ZipCode = customerDTO.zip;
                        customerNew.Location = customerDTO.location;
                        customerNew.PhoneNumber = customerDTO.phoneNumber;
                        customerNew.Email = customerDTO.email;
                        customerNew.IsActive = customerDTO.isActive;
                        customerNew.IsDeleted = customerDTO.isDeleted;
                        customerNew.CreatedDateTime = customerDTO.createdAt;
                        customerNew.UpdatedDateTime = customerDTO.updatedAt;
                        customerNew.IsSyncSuccess = true;
                        customerNew.FailSyncAttemptCount = 0;
                        
                        PTDB.Customers.Add(customerNew);
                        // Saved at once so that CustomerId, read on the next line, is the value
                        // stored by the database.
                        PTDB.SaveChanges();
                        
                        return customerNew.CustomerId;
                    }
                    else
                    {
                        // An existing match returns the local id without any write.
                        return customer.CustomerId;
                    }                    
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ParkedOrderDAO", "InsertCustomer(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }               
                // On every failure path the exception is logged and null is returned. The caller
                // treats null as "no customer", so a failed insert does not stop the order line
                // from being saved.
                return null;
            }
            catch (System.Data.Entity.Core.UpdateException dbUE)
            {
                AppLog.Error("ParkedOrderDAO", "InsertCustomer(2)", dbUE.ToString(), "");             
                return null;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbUE)
            {
                AppLog.Error("ParkedOrderDAO", "InsertCustomer(3)", dbUE.ToString(), "");             
                return null;
            }
            catch (Exception ex)
            {
                AppLog.Error("ParkedOrderDAO", "InsertCustomer(4)", ex.ToString(), "");
                return null;
            }

            // Reached only when customerDTO is null.
            return null;
        }
        #endregion

        #region == Update Parked Order Sync Status ==
        /// <summary>
        /// Update Parked Order Sync Status
        /// </summary>
        /// <param name="ParkedOrdersReponse syncOrderResponse"></param>
        /// <param name="List<Guid> parkedOrderGuid"></param>
        /// <param name="int maxAttempt"></param>
        /// <param name="int customerId"></param>
        /// <returns>bool</returns>
        public bool UpdateParkedOrderSyncStatus(ParkedOrdersReponse syncOrderResponse, List<Guid> parkedOrderGuid, int maxAttempt, int customerId)
        {
            // Stays false unless SaveChanges at the end succeeds. Any exception, including a null
            // list or null response, is logged and ends in false.
            bool isUpdated = false;
            try
            {
                using (BaseDA baseDA = new BaseDA())
                {
                    // Each Guid in parkedOrderGuid is a ParkedOrderUuid. All local lines of that
                    // order are updated together, and a Guid with no local lines is skipped.
                    for (var i = 0; i < parkedOrderGuid.Count(); i++)
                    {
                        Guid tempGuid = parkedOrderGuid[i];
                        // The first matching line serves as the reference. Its
                        // FailSyncAttemptCount decides the new count for every line of the order,
                        // so lines with differing counts all end up with the same value.
                        var orderResult = baseDA.PTDB.ParkedOrders.Where(po => po.ParkedOrderUuid == tempGuid).FirstOrDefault();
                        if(orderResult!=null)
                        {
                            // A successful send marks every line of the order as synced and stamps
                            // the attempt time. GetParkedOrder only selects lines with
                            // IsSyncSuccess false, so these lines stop being offered.
                            if (syncOrderResponse.status == true)
                            {
                                foreach (var result in baseDA.PTDB.ParkedOrders.Where(x => x.ParkedOrderUuid.Equals(tempGuid)).ToList())
                                {
                                    result.IsSyncSuccess = true;
                                    result.SyncAttemptDate = DateTime.Now;
                                }

                                // A customerId of 0 or less means no customer to update. Otherwise
                                // that customer is marked synced, which is repeated for each order
                                // in the list.
                                if (customerId > 0)
                                {
                                    var customerResult = baseDA.PTDB.Customers.Where(cust => cust.CustomerId == customerId).FirstOrDefault();
                                    if (customerResult != null)
                                    {
                                        customerResult.IsSyncSuccess = true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var result in baseDA.PTDB.ParkedOrders.Where(x => x.ParkedOrderUuid.Equals(tempGuid)).ToList())
                                {
                                    result.SyncAttemptDate = DateTime.Now;
                                    // Failure counting cycles from 1 to maxAttempt and back. With
                                    // maxAttempt 3, a count of 1 becomes 2, 2 becomes 3, and 3
                                    // returns to 1. After the reset GetParkedOrder offers the
                                    // lines again immediately, without a wait.
                                    if (orderResult.FailSyncAttemptCount == maxAttempt)
                                    {
                                        result.FailSyncAttemptCount = 1;                                    
                                    }
                                    else
                                    {
                                        // Convert.ToByte throws an OverflowException if the sum
                                        // exceeds 255. That is caught by the general handler, and
                                        // since SaveChanges has not run, no change in this call is
                                        // stored.
                                        result.FailSyncAttemptCount = Convert.ToByte(orderResult.FailSyncAttemptCount + 1);
                                    }
                                }
                            }
                        }                        
                    }
                    // One SaveChanges covers every order in the list, so the updates succeed or
                    // fail as one unit.
                    baseDA.PTDB.SaveChanges();
                }
                // Set only after SaveChanges returned without an exception, so true means every
                // change was stored.
                isUpdated = true;
            }     
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatus(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                
            }
            catch (System.Data.Entity.Core.UpdateException dbUE)
            {
                AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatus(2)", dbUE.ToString(), "");
                
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbUE)
            {
                AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatus(3)", dbUE.ToString(), "");
                
            }
            catch (Exception ex)
            {
                AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatus(4)", ex.ToString(), "");               
            }
            return isUpdated;
        }
        #endregion

        #region == Update Parked Order Sync Status New ==
        /// <summary>
        /// Update Parked Order Sync Status
        /// </summary>
        /// <param name="ParkedOrdersReponse syncOrderResponse"></param>
        /// <param name="List<Guid> parkedOrderGuid"></param>
        /// <param name="int maxAttempt"></param>
        /// <param name="int customerId"></param>
        /// <returns>bool</returns>
        public bool UpdateParkedOrderSyncStatusNew(ParkedOrdersReponse syncOrderResponse, List<Guid> rowNumberGuid, int maxAttempt, int customerId)
        {
            // Same flow as UpdateParkedOrderSyncStatus, with the same success, failure-counter and
            // customer rules, except that the Guids are RowNumberUuid values.
            bool isUpdated = false;
            try
            {
                using (BaseDA baseDA = new BaseDA())
                {
                    // Each Guid here groups lines by RowNumberUuid, so a single row-group of an
                    // order is updated rather than the whole order.
                    for (var i = 0; i < rowNumberGuid.Count(); i++)
                    {
                        Guid tempGuid = rowNumberGuid[i];
                        // The first line with this RowNumberUuid supplies the reference
                        // FailSyncAttemptCount for the whole group, and a Guid with no lines is
                        // skipped.
                        var orderResult = baseDA.PTDB.ParkedOrders.Where(po => po.RowNumberUuid == tempGuid).FirstOrDefault();
                        if (orderResult != null)
                        {
                            if (syncOrderResponse.status == true)
                            {
                                foreach (var result in baseDA.PTDB.ParkedOrders.Where(x => x.RowNumberUuid.Equals(tempGuid)).ToList())
                                {
                                    result.IsSyncSuccess = true;
                                    result.SyncAttemptDate = DateTime.Now;
                                }

                                if (customerId > 0)
                                {
                                    var customerResult = baseDA.PTDB.Customers.Where(cust => cust.CustomerId == customerId).FirstOrDefault();
                                    if (customerResult != null)
                                    {
                                        customerResult.IsSyncSuccess = true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var result in baseDA.PTDB.ParkedOrders.Where(x => x.RowNumberUuid.Equals(tempGuid)).ToList())
                                {
                                    result.SyncAttemptDate = DateTime.Now;
                                    // Same cycle as before: reaching maxAttempt resets the count
                                    // to 1, otherwise it goes up by one. For example, maxAttempt 5
                                    // with a count of 5 becomes 1, and 4 becomes 5.
                                    if (orderResult.FailSyncAttemptCount == maxAttempt)
                                    {
                                        result.FailSyncAttemptCount = 1;
                                    }
                                    else
                                    {
                                        result.FailSyncAttemptCount = Convert.ToByte(orderResult.FailSyncAttemptCount + 1);
                                    }
                                }
                            }
                        }
                    }
                    // Changes for all row-groups are stored in one SaveChanges. An exception
                    // before or during it leaves all of them unsaved and the method returns false.
                    baseDA.PTDB.SaveChanges();
                }
                
                isUpdated = true;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatusNew(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException dbUE)
            {
                AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatusNew(2)", dbUE.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbUE)
            {
                AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatusNew(3)", dbUE.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("ParkedOrderDAO", "UpdateParkedOrderSyncStatusNew(4)", ex.ToString(), "");
            }
            return isUpdated;
        }
        #endregion

        #region == Update Sync DateTime ==
        /// <summary>
        /// Get Sync DateTime Info
        /// </summary>
        /// <param name="DateTime updateSyncDate"></param>
        /// <returns>bool</returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            // Counterpart of GetParkedOrderLastSyncDate. It writes the high-water mark that the
            // reader returns later.
            bool isSyncSuccess = false;
            try
            {
                // Updates every SyncDetails row named "ParkedOrder". If there is none, nothing is
                // changed but the method still returns true, and the reader keeps returning
                // CoreHelper.DefaultDateTime.
                var syncDetails = PTDB.SyncDetails.Where(p => p.TableName == "ParkedOrder");
                foreach (var sync in syncDetails)
                {
                    sync.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                isSyncSuccess = true;  
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false. Only the general Exception is
                // caught here, unlike the other update methods.
                AppLog.Error("ParkedOrderDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return isSyncSuccess;
        }
        #endregion
    
        /// <summary>
        /// Builds the next batch of local parked-order lines to send for one POS, with up to limit
        /// lines. A failure is logged rather than thrown, and the wrapper comes back holding
        /// whatever was collected before it.
        /// </summary>
        public ParkedOrderListClass GetParkedOrder(int posId, int limit, int maxAttempt, int attemptDurationInHours)
        {
            ParkedOrderListClass parkedOrderList = new ParkedOrderListClass() { parkedOrderData = new List<ParkedOrderDTO>() };
            try
            {
                // A line qualifies when it is unsynced and either below maxAttempt failures, or
                // exactly at maxAttempt with attemptDurationInHours passed since SyncAttemptDate.
                // For example, with maxAttempt 3 and a duration of 2, a line that reached 3
                // failures at 10:00 is held back until 12:00. DbFunctions.AddHours lets that date
                // arithmetic run in the SQL query.
                var parkedOrders = PTDB.ParkedOrders
                    .Where(po => po.PosId == posId &&
                        ((po.FailSyncAttemptCount < maxAttempt && po.IsSyncSuccess == false) ||
                        (po.FailSyncAttemptCount == maxAttempt && DateTime.Now >= DbFunctions.AddHours(po.SyncAttemptDate, attemptDurationInHours) && po.IsSyncSuccess == false)))
                    .OrderBy(po => po.CreatedDateTime).ThenBy(po => po.LineNumber).Take(limit).ToList();

                // Lines are ordered by creation time and then line number before Take. The limit
                // counts lines, not orders, so one order's lines can be split across two batches.
                foreach (var po in parkedOrders)
                {
                    // Each line loads its customer with a separate query. The entity, which may be
                    // null, is then passed to CustomerDAO.GetCustomerDTO for the customer_info
                    // field.
                    var customer = PTDB.Customers.Where(cust => cust.CustomerId == po.CustomerId).FirstOrDefault();
                    // The DTO is a field-by-field copy of the stored line. It uses the stored
                    // UpdatedDateTime and the local CustomerId, and is filled in the same ordered
                    // sequence as the query result.
                    parkedOrderList.parkedOrderData.Add(new ParkedOrderDTO
                    {
                        tableId = po.TableId,
                        posId = po.PosId,
                        parkedOrderUuid = po.ParkedOrderUuid,
                        rowNumberUuid = po.RowNumberUuid,
                        cartIndexUuid = po.CartIndexUuid,
                        customerId = po.CustomerId,
                        lineNumber = po.LineNumber,
                        productId = po.ProductId,
                        productName = po.ProductName,
                        comment = po.Comment,
                        weightUnit = po.WeightUnit,
                        quantity = po.Quantity,
                        productPriceIncludingVat = po.ProductPriceInclVat,
                        productPriceExcludingVat = po.ProductPriceExclVat,
                        totalProductPriceIncludingVat = po.TotalProductPriceInclVat,
                        totalProductPriceExcludingVat = po.TotalProductPriceExclVat,
                        totalVatAmount = po.TotalVatAmount,
                        subTotal = po.SubTotal,
                        purchasePrice = po.PurchasePrice,
                        vatrateMultiplier = po.VatRateMultiplier,
                        vatratePercent = po.VatRatePercent,
                        discountPercentage = po.DiscountPercentage,
                        productDiscount = po.ProductDiscount,
                        totalProductDiscount = po.TotalProductDiscount,
                        normalPriceIncludingVat = po.NormalPriceInclVat,
                        normalPriceExcludingVat = po.NormalPriceExclVat,
                        takeawayPriceIncludingVat = po.TakeAwayPriceInclVat,
                        takeawayPriceExcludingVat = po.TakeAwayPriceExclVat,
                        oldProductPriceInclVat = po.OldProductPriceInclVat,
                        oldProductPriceExclVat = po.OldProductPriceExclVat,
                        specialProductPriceInclVat = po.SpecialProductPriceInclVat,
                        specialProductPriceExclVat = po.SpecialProductPriceExclVat,
                        comboParentProductId = po.ComboParentProductId,
                        isCombo = po.IsCombo,
                        isCampaign = po.IsCampaign,
                        isConnectedProduct = po.IsConnectedProduct,
                        hasConnectedProduct = po.HasConnectedProduct,
                        isPerUnit = po.IsPerUnit,
                        isForce = po.IsForce,
                        isEditable = po.IsEditable,
                        isTakeaway = po.IsTakeAway,
                        isPriceChanged = po.IsPriceChanged,
                        isLocked = po.IsLocked,
                        isBonged = po.IsBonged,
                        isPaymentDone = po.IsPaymentDone,
                        isActive = po.IsActive,
                        isDeleted = po.IsDeleted,
                        createdBy = po.CreatedBy,
                        createdAt = po.CreatedDateTime,
                        updatedBy = po.UpdatedBy,
                        updatedAt = po.UpdatedDateTime,
                        customer_info = CustomerDAO.GetCustomerDTO(customer)
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. parkedOrderData is created up front, so callers
                // always get a non-null list, which may be empty or partly filled.
                AppLog.Error("ParkedOrderDAO", "GetParkedOrder", ex.ToString(), "");
            }
            // The result is never null. An empty parkedOrderData means either nothing is pending
            // for this POS or the query failed before any line was added.
            return parkedOrderList;
        }
}
}
