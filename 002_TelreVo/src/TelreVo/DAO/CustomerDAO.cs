/*
 * Moves customer records between the local database and the server in both directions. Received
 * customers go through SaveCustomers, which inserts or updates them by uuid, while
 * GetCustomerLastSyncDate and UpdateSyncDateTime read and write the "ReceiveCustomers" row of
 * SyncDetails that marks how far receiving has got. For sending, GetCustomer picks unsynced
 * customers by fail count and retry wait, and UpdateCustomerSyncStatus then records each server
 * response on the same CustomerId. SaveCustomers and the sync-date methods use the inherited PTDB
 * context, while GetCustomer and UpdateCustomerSyncStatus open their own BaseDA in a using block.
 * Apart from GetCustomerLastSyncDate and GetCustomerDTO, the methods catch exceptions, log them
 * through AppLog and return a value instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PTEntityModel;
using TelreVo.DTO;
using TelreVo.Common;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;

namespace TelreVo.DAO
{
    /// <summary>
    /// This class defines the database operations on Customers table
    /// </summary>
    public class CustomerDAO :BaseDA
    {

        /// <summary>
        /// To Get Last Sync DateTime of Customers
        /// </summary>
        /// <srstype>FUT</srstype>
        /// <creationdate>05/04/2016</creationdate>
       
        public DateTime GetCustomerLastSyncDate()
        {
            DateTime? lastSyncDate;
            // SingleOrDefault gives null when no SyncDetails row has this name, and throws if more
            // than one does, with no handler here to catch it.
            lastSyncDate = (from p in PTDB.SyncDetails
                            where p.TableName == "ReceiveCustomers"
                            select p.LastSyncDate).SingleOrDefault();

            // A null date, meaning no sync row or no recorded date, falls back to
            // CoreHelper.DefaultDateTime.
            return lastSyncDate != null ? Convert.ToDateTime(lastSyncDate) : CoreHelper.DefaultDateTime;
        }
        /// <summary>
        /// To Save received Customers
        /// </summary>
        /// <srstype>FUT</srstype>
        /// <param name="customerData"></param>
        /// <returns>true if an error occurred</returns>
        /// <creationdate>05/04/2016</creationdate>
        public bool SaveCustomers(IList<CustomerDTO> customerData)
        {
            bool retVal = false;

            // Every stored uuid is read once before the loop, and this snapshot alone decides
            // insert versus update for each incoming customer.
            var uuids = PTDB.Customers.Select(m => m.CustomerUuid).ToArray();
            // Holds the server id of the customer being processed, so each catch block can log
            // which record failed.
            int? serverCustomerId = 0;
            Customers existingCustomer = null;
            try
            {
                // Change detection is switched off for the batch and switched back on after the
                // try/catch, which every path reaches because the last handler catches any
                // Exception.
                PTDB.Configuration.AutoDetectChangesEnabled = false;

                // Each DTO becomes a new entity with IsSyncSuccess true, since data received from
                // the server needs no upload.
                var customerList = customerData.Select(customer => new Customers
                {
                    ServerCustomerId = customer.customerId,
                    CustomerName = customer.name,
                    Address = customer.address,
                    ZipCode = customer.zip,
                    Location = customer.location,
                    PhoneNumber = customer.phoneNumber,
                    Email = customer.email,
                    IsActive = customer.isActive,
                    IsDeleted = customer.isDeleted,
                    CustomerUuid = customer.customerUuid,
                    CreatedDateTime = customer.createdAt,
                    UpdatedDateTime = customer.updatedAt,
                    IsSyncSuccess = true
                }).ToList();

                foreach (var newCustomer in customerList)
                {
                    serverCustomerId = newCustomer.ServerCustomerId;
                    // A uuid not in the snapshot is added as a new row with its fail count reset
                    // to 0.
                    if (!uuids.Contains(newCustomer.CustomerUuid))
                    {
                        newCustomer.FailSyncAttemptCount = 0;
                        newCustomer.IsSyncSuccess = true;
                        PTDB.Customers.Add(newCustomer);
                    }
                    else
                    {
                        // Fetches the stored entity for this uuid so its fields can be overwritten
                        // in place instead of adding a second row.
                        existingCustomer = (from m in PTDB.Customers where m.CustomerUuid == newCustomer.CustomerUuid select m).FirstOrDefault();

                        if (existingCustomer != null)
                        {
                            existingCustomer.ServerCustomerId = newCustomer.ServerCustomerId;
                            existingCustomer.CustomerName = newCustomer.CustomerName;
                            existingCustomer.Address = newCustomer.Address;
                            existingCustomer.ZipCode = newCustomer.ZipCode;
                            existingCustomer.Location = newCustomer.Location;
                            existingCustomer.PhoneNumber = newCustomer.PhoneNumber;
                            existingCustomer.Email = newCustomer.Email;
                            existingCustomer.IsActive = newCustomer.IsActive;
                            existingCustomer.IsDeleted = newCustomer.IsDeleted;

                            // Null timestamps from the server leave the stored ones as they are,
                            // while the other fields above are overwritten even when the incoming
                            // value is null.
                            if (newCustomer.CreatedDateTime != null)
                                existingCustomer.CreatedDateTime = newCustomer.CreatedDateTime;

                            if (newCustomer.UpdatedDateTime != null)
                                existingCustomer.UpdatedDateTime = newCustomer.UpdatedDateTime;

                            // An update from the server clears any pending upload state, so
                            // GetCustomer no longer selects this row.
                            existingCustomer.IsSyncSuccess = true;
                            existingCustomer.FailSyncAttemptCount = 0;
                        }
                    }

                    // Saving per customer means rows saved before a failure stay committed; if the
                    // third of five customers fails, the first two are kept, the last two are
                    // never processed and true is returned.
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Logs every property error of every failing entity before reporting failure.
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("CustomerDAO", "SaveCustomers(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
                retVal = true;
            }
            catch (UpdateException ex)
            {
                // serverCustomerId still holds the id of the record whose save threw.
                AppLog.Error("CustomerDAO", "SaveCustomers(2)", "Error in record - CustomerID: " + serverCustomerId + ", error message : " + ex.ToString(), "");
                retVal = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("CustomerDAO", "SaveCustomers(3)", "Error in record - CustomerID: " + serverCustomerId + ", error message : " + ex.ToString(), "");
                retVal = true;
            }
            catch (Exception ex)
            {
                retVal = true;
                AppLog.Error("CustomerDAO", "SaveCustomers(4)", "Error in record - CustomerID: " + serverCustomerId + ", error message : " + ex.ToString(), "");
            }
            // Restores change detection on the shared context for later callers.
            PTDB.Configuration.AutoDetectChangesEnabled = true;

            // The result is inverted: true means an error occurred, false means every customer was
            // saved.
            return retVal;
        }

        /// <summary>
        /// To Get Customers list to send 
        /// </summary>
        /// <srstype>FUT</srstype>
        /// <param name="totalCustomersToSync"></param>
        /// <param name="maximumFailSyncAttemptCount"></param>
        /// <param name="syncAttemptInHours"></param>
        /// <returns>Customers list</returns>
        /// <creationdate>05/04/2016</creationdate>
        public CustomersListClass GetCustomer(int totalCustomersToSync, int maximumFailSyncAttemptCount, int syncAttemptInHours)
        {
            // This object is returned even on error; customerData is assigned only when the query
            // succeeds.
            CustomersListClass customerListToReturn = new CustomersListClass();
            IList<CustomerDTO> customerDTOList = null;

            try
            {
                using (var baseDA = new BaseDA())
                {
                    // Unsynced rows below maximumFailSyncAttemptCount are picked at once, and rows
                    // at the maximum only after syncAttemptInHours have passed since
                    // SyncAttemptDate. With a maximum of 3 and 2 hours, a count of 2 qualifies
                    // now, and a count of 3 qualifies only when the last attempt is over 2 hours
                    // old. Rows above the maximum are never picked, the oldest CreatedDateTime
                    // goes first, and at most totalCustomersToSync rows are returned.
                    customerDTOList = (from cu in baseDA.PTDB.Customers
                                       where (cu.FailSyncAttemptCount < maximumFailSyncAttemptCount && cu.IsSyncSuccess == false) ||
                                       (cu.FailSyncAttemptCount == maximumFailSyncAttemptCount && DateTime.Now >= System.Data.Entity.DbFunctions.AddHours(cu.SyncAttemptDate, syncAttemptInHours) && cu.IsSyncSuccess == false)

                                       orderby cu.CreatedDateTime ascending
                                       select new CustomerDTO
                                       {
                                           // The local CustomerId is sent, not ServerCustomerId,
                                           // and UpdateCustomerSyncStatus later looks the row up
                                           // by this same id.
                                           customerId = cu.CustomerId,
                                           customerUuid = cu.CustomerUuid,
                                           name = cu.CustomerName,
                                           address = cu.Address,
                                           zip = cu.ZipCode,
                                           location = cu.Location,
                                           phoneNumber = cu.PhoneNumber,
                                           email = cu.Email,
                                           isActive = cu.IsActive,
                                           isDeleted = cu.IsDeleted,
                                           createdAt = cu.CreatedDateTime,
                                           createdBy = cu.CreatedBy,
                                           updatedAt = cu.UpdatedDateTime,
                                           updatedBy = cu.UpdatedBy

                                       }).Take(totalCustomersToSync).ToList();



                }
                if (customerDTOList != null)
                {
                    customerListToReturn.customerData = customerDTOList;
                }
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("CustomerDAO", "GetCustomer(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
            }
            catch (UpdateException ex)
            {
                AppLog.Error("CustomerDAO", "GetCustomer(2)", ex.ToString(), "");
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("CustomerDAO", "GetCustomer(3)", ex.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("CustomerDAO", "GetCustomer(4)", ex.ToString(), "");
            }

            return customerListToReturn;
        }


        /// <summary>
        /// To Update Customers list sync status
        /// </summary>
        /// <srstype>FUT</srstype>
        /// <param name="syncCustomersResponse"></param>
        /// <param name="customerId"></param>
        /// <param name="maxAttempt"></param>
        /// <returns>true/false</returns>
        /// <creationdate>05/04/2016</creationdate>
        /// <summary>
        /// The customer of an order or a parked order, as the server receives it
        /// </summary>
        public static CustomerDTO GetCustomerDTO(Customers customer)
        {
            // A null entity maps to null; otherwise the fields match the projection in
            // GetCustomer.
            if (customer == null)
                return null;
            return new CustomerDTO
            {
                customerId = customer.CustomerId,
                customerUuid = customer.CustomerUuid,
                name = customer.CustomerName,
                address = customer.Address,
                zip = customer.ZipCode,
                location = customer.Location,
                phoneNumber = customer.PhoneNumber,
                email = customer.Email,
                isActive = customer.IsActive,
                isDeleted = customer.IsDeleted,
                createdAt = customer.CreatedDateTime,
                createdBy = customer.CreatedBy,
                updatedAt = customer.UpdatedDateTime,
                updatedBy = customer.UpdatedBy
            };
        }

        public bool UpdateCustomerSyncStatus(CustomersReponse syncCustomersResponse, int customerId, int maxAttempt)
        {
            bool retval = false;

            try
            {
                using (var baseDA = new BaseDA())
                {
                    // SingleOrDefault throws if several rows share the id, which the generic
                    // handler logs before false is returned.
                    var customer = (from cu in baseDA.PTDB.Customers

                                    where cu.CustomerId == customerId
                                    select cu).SingleOrDefault();

                    // When no row matches, nothing is saved but the method still returns true.
                    if (customer != null)
                    {
                        // Success sets IsSyncSuccess and leaves FailSyncAttemptCount as it was,
                        // which GetCustomer ignores once the row is synced.
                        if (syncCustomersResponse.status == true)
                        {
                            customer.IsSyncSuccess = true;
                        }
                        else
                        {
                            // At the maximum the count wraps to 1 instead of growing; with
                            // maxAttempt 3 it goes 0, 1, 2, 3, then after the timed retry in
                            // GetCustomer a further failure sets it to 1, allowing quick retries
                            // again. Convert.ToByte throws OverflowException past 255, which the
                            // generic handler catches, returning false.
                            if (customer.FailSyncAttemptCount == maxAttempt)
                                customer.FailSyncAttemptCount = 1;
                            else
                                customer.FailSyncAttemptCount = Convert.ToByte(customer.FailSyncAttemptCount + 1); // To maintain the sync count for an record 
                        }

                        // Stamped on success and failure alike, and this is the time GetCustomer
                        // measures the retry wait from.
                        customer.SyncAttemptDate = DateTime.Now;//To mainatin the last Sync Attempt Date TIme

                        baseDA.PTDB.SaveChanges();
                    }
                }

                // Reached only when the lookup and save did not throw.
                retval = true;
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("CustomerDAO", "UpdateCustomerSyncStatus(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
            }
            catch (UpdateException ex)
            {
                AppLog.Error("CustomerDAO", "UpdateCustomerSyncStatus(2)", ex.ToString(), "");
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("CustomerDAO", "UpdateCustomerSyncStatus(3)", ex.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("CustomerDAO", "UpdateCustomerSyncStatus(4)", ex.ToString(), "");
            }

            return retval;
        }

        /// <summary>
        /// To Update sync date Time of Customers
        /// </summary>
        /// <srstype>FUT</srstype>
        /// <param name="updateSyncDate"></param>
        /// <returns>true/false</returns>
        /// <creationdate>05/04/2016</creationdate>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool retVal = false;
            try
            {
                // Every row named "ReceiveCustomers" gets the new date, and with no matching row
                // nothing changes but true is still returned.
                var results = (from syncDetail in this.PTDB.SyncDetails
                               where syncDetail.TableName == "ReceiveCustomers"
                               select syncDetail);
                foreach (var result in results)
                {
                    result.LastSyncDate = updateSyncDate;
                }
                // Saves on the inherited PTDB context, so any other pending changes tracked there
                // are saved too.
                this.PTDB.SaveChanges();
                retVal = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, the opposite convention to
                // SaveCustomers.
                AppLog.Error("CustomerDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return retVal;
        }

    }
}
