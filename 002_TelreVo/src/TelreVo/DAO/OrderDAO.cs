/*
 * Reads and updates order sync bookkeeping in the PTDB context: which orders of a POS still need
 * sending, their attempt counters and results, and the last sync time kept in SyncDetails under
 * "Orders". GetOrder selects unsynced orders and builds full DTOs with lines, payments and
 * customer, and UpdateOrderSyncStatus records the result for one order. GetReceiptCopyCountOrder
 * and UpdateReceiptCopyCountStatus handle orders that have already synced but whose receipt copy
 * count is still pending, and they share the same FailSyncAttemptCount and SyncAttemptDate.
 * Methods that wrap their work in try/catch log errors and return false, null or a partial list
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;
using System.Data.SqlClient;
using System.Dynamic;

namespace TelreVo.DAO
{
    /// <summary>
    /// The instance methods use the PTDB context inherited from BaseDA directly, while some methods
    /// open a separate BaseDA of their own.
    /// </summary>
    public class OrderDAO : BaseDA
    {
        public OrderDAO()
        {
        }

        public DateTime GetOrderLastSyncDate()
        {
            // SingleOrDefault expects at most one SyncDetails row named "Orders"; a second such
            // row makes it throw, and nothing in this method catches that.
            DateTime? lastSyncDate = this.PTDB.SyncDetails.Where(p => p.TableName == "Orders").Select(p => p.LastSyncDate).SingleOrDefault();
            // If there is no row, or LastSyncDate is null, the result falls back to
            // CoreHelper.DefaultDateTime.
            return (lastSyncDate.HasValue ? Convert.ToDateTime(lastSyncDate) : CoreHelper.DefaultDateTime);
        }

        /// <summary>
        /// Records the outcome of one order sync attempt and returns true once the save completes,
        /// including when no order has orderId, because nothing is changed then.
        /// </summary>
        public bool UpdateOrderSyncStatus(OrdersReponse syncOrderResponse,int orderId,int maxAttempt,int customerId) 
        {
            bool status = false;
            try
            {
                // Works on its own BaseDA, disposed at the end of the block, so the entities
                // tracked here don't stay in this instance's PTDB.
                using (BaseDA baseDA = new BaseDA())
                {

                    var existingOrder = baseDA.PTDB.Orders.Where(or => or.OrderId == orderId).SingleOrDefault();
                    if (existingOrder != null)
                    {
                        if (syncOrderResponse.status)
                        {
                            existingOrder.IsSyncSuccess = true;
                            // A customerId of zero or less skips flagging the customer.
                            if (customerId > 0)
                            {
                                var existingCustomer = baseDA.PTDB.Customers.Where(cust => cust.CustomerId == customerId).FirstOrDefault();
                                if (existingCustomer != null)
                                {
                                    existingCustomer.IsSyncSuccess = true;
                                }
                            }
                        }
                        else
                        {
                            // The failure counter cycles: with maxAttempt 3, counts go 1, 2, 3,
                            // and a failure at 3 resets the count to 1, so GetOrder makes the
                            // order eligible again at once instead of after the hour wait.
                            // Convert.ToByte throws if the sum passes 255, and the general catch
                            // turns that into false.
                            if (existingOrder.FailSyncAttemptCount == maxAttempt)
                                existingOrder.FailSyncAttemptCount = 1;
                            else
                                existingOrder.FailSyncAttemptCount = Convert.ToByte(existingOrder.FailSyncAttemptCount + 1);
                        }
                        // Stamped on success and failure alike; when the counter equals the
                        // maximum, GetOrder and GetReceiptCopyCountOrder measure their wait from
                        // this time.
                        existingOrder.SyncAttemptDate = DateTime.Now;
                        
                    }
                    // Runs even when no order was found, and then saves nothing.
                    baseDA.PTDB.SaveChanges();
                }
                // Reached only after SaveChanges returns, so every catch below leaves the result
                // false.
                status = true;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // Each validation failure is logged per property, and the numbered tags (1) to (4)
                // show which catch fired.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("OrderDAO", "UpdateOrderSyncStatus(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException ue)
            {
                AppLog.Error("OrderDAO", "UpdateOrderSyncStatus(2)", ue.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbu)
            {
                AppLog.Error("OrderDAO", "UpdateOrderSyncStatus(3)", dbu.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("OrderDAO", "UpdateOrderSyncStatus(4)", ex.ToString(), "");
            }
            return status; 
        }
  
        /// <summary>
        /// Sets LastSyncDate on every SyncDetails row named "Orders" and saves. With no such row
        /// nothing changes and the result is still true; any exception is logged and gives false.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {

            bool status = false;
            try
            {
                var SyncDetailsForOrder = (from SyncDetails in PTDB.SyncDetails
                                           where SyncDetails.TableName == "Orders"
                                           select SyncDetails);

                foreach (SyncDetails item in SyncDetailsForOrder)
                {
                    item.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                status = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("OrderDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return status;
        }

        /// <summary>
        /// Finds one order of the POS that has already synced (IsSyncSuccess) but still has
        /// ReceiptCopyCountSyncStatus 1, under the same attempt rule as GetOrder. It returns a
        /// small DTO with the fields needed to send the copy count, or null when nothing matches or
        /// any error occurs.
        /// </summary>
        public OrderDTO GetReceiptCopyCountOrder(int posId, int maximumFailSyncAttemptCount, int syncAttemptInHours) 
        {
            OrderDTO returnOrder = null;
            try
            {
                using (BaseDA baseDA = new BaseDA())
                {

                    // The second branch admits an order whose counter equals the maximum only
                    // after syncAttemptInHours have passed since SyncAttemptDate; for example,
                    // with a maximum of 3, 2 hours and a last attempt at 10:00, the order
                    // qualifies from 12:00. Counters above the maximum match neither branch.
                    // DbFunctions.AddHours keeps the date arithmetic inside the SQL query. No
                    // ordering is set, so the database decides which match FirstOrDefault returns.
                    returnOrder = baseDA.PTDB.Orders
                       .Where(ord => ord.PosId == posId && ((
                       ord.FailSyncAttemptCount < maximumFailSyncAttemptCount &&
                        ord.IsSyncSuccess == true &&
                      ord.ReceiptCopyCountSyncStatus == 1)
                       ||
                       (ord.FailSyncAttemptCount == maximumFailSyncAttemptCount &&
                       (DateTime.Now >= DbFunctions.AddHours(ord.SyncAttemptDate, syncAttemptInHours)) &&
                        ord.IsSyncSuccess == true &&
                        ord.ReceiptCopyCountSyncStatus == 1)))
                        .Select(ord => new OrderDTO
                        {
                            orderId = ord.OrderId,
                            receiptNumber = ord.ReceiptNumber,
                            orderUuid = ord.OrderUuid,
                            ReceiptCopyCount = ord.ReceiptCopyCount,
                            receiptType = ord.ReceiptType,
                            receiptTypeValue=ord.ReceiptTypeValue
                        })
                    .FirstOrDefault();
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("OrderDAO", "GetReceiptCopyCountOrder(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException ue)
            {
                AppLog.Error("OrderDAO", "GetReceiptCopyCountOrder(2)", ue.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbu)
            {
                AppLog.Error("OrderDAO", "GetReceiptCopyCountOrder(3)", dbu.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("OrderDAO", "GetReceiptCopyCountOrder(4)", ex.ToString(), "");
            }
            return returnOrder;
        
        }

        /// <summary>
        /// Records the result of one receipt copy count sync. Success sets
        /// ReceiptCopyCountSyncStatus to 2, which removes the order from GetReceiptCopyCountOrder's
        /// filter, while failure advances the same FailSyncAttemptCount cycle that order sync uses.
        /// </summary>
        public bool UpdateReceiptCopyCountStatus(ApiResponse receiptCopyCountSyncResponse, int orderId, int maxAttempt) 
        {
            bool status = false;
            try
            {
                using (BaseDA baseDA = new BaseDA())
                {

                    var existingOrder = baseDA.PTDB.Orders.Where(or => or.OrderId == orderId).SingleOrDefault();
                    if (existingOrder != null)
                    {
                        if (receiptCopyCountSyncResponse.status)
                        {                           
                              existingOrder.ReceiptCopyCountSyncStatus = 2;
                        }
                        else
                        {
                            if (existingOrder.FailSyncAttemptCount == maxAttempt)
                                existingOrder.FailSyncAttemptCount = 1;
                            else
                                existingOrder.FailSyncAttemptCount = Convert.ToByte(existingOrder.FailSyncAttemptCount + 1);
                        }
                        // Updated in both cases, so the hour wait in GetReceiptCopyCountOrder
                        // starts from this attempt.
                        existingOrder.SyncAttemptDate = DateTime.Now;

                    }
                    // Runs even when no order matched, and the method then returns true with
                    // nothing changed.
                    baseDA.PTDB.SaveChanges();
                }
                status = true;
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("OrderDAO", "UpdateReceiptCopyCountStatus(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException ue)
            {
                AppLog.Error("OrderDAO", "UpdateReceiptCopyCountStatus(2)", ue.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbu)
            {
                AppLog.Error("OrderDAO", "UpdateReceiptCopyCountStatus(3)", dbu.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("OrderDAO", "UpdateReceiptCopyCountStatus(4)", ex.ToString(), "");
            }
            return status;

        
        }

    
        /// <summary>
        /// Builds the batch of unsynced orders for one POS, oldest CreatedDateTime first and at
        /// most limit of them, each with its lines, payments and customer. On an exception the
        /// error is logged and the returned list holds whatever orders were added before it.
        /// </summary>
        public OrdersListClass GetOrder(int posId, int limit, int maxAttempt, int attemptDurationInHours)
        {
            OrdersListClass ordersList = new OrdersListClass() { orderData = new List<OrderDTO>() };
            try
            {
                // Uses the same two-branch rule as GetReceiptCopyCountOrder, but for IsSyncSuccess
                // false: below maxAttempt an order is retried at once, and at maxAttempt only
                // after attemptDurationInHours since SyncAttemptDate. ToList runs this query
                // before the loop sends its own queries on PTDB.
                var orders = PTDB.Orders
                    .Where(ord => ord.PosId == posId &&
                        ((ord.FailSyncAttemptCount < maxAttempt && ord.IsSyncSuccess == false) ||
                        (ord.FailSyncAttemptCount == maxAttempt && DateTime.Now >= DbFunctions.AddHours(ord.SyncAttemptDate, attemptDurationInHours) && ord.IsSyncSuccess == false)))
                    .OrderBy(ord => ord.CreatedDateTime).Take(limit).ToList();

                foreach (var ord in orders)
                {
                    // The customer, the lines and the payments are each fetched with separate
                    // queries per order, and a missing customer passes null to
                    // CustomerDAO.GetCustomerDTO.
                    var customer = PTDB.Customers.Where(cust => cust.CustomerId == ord.CustomerId).FirstOrDefault();
                    // Lines and payments are sorted by LineNumber and loaded with ToList before
                    // the DTO mapping, so the mapping runs in memory rather than in SQL.
                    ordersList.orderData.Add(new OrderDTO
                    {
                        orderId = ord.OrderId,
                        posId = ord.PosId,
                        posUserId = ord.PosUserId,
                        orderUuid = ord.OrderUuid,
                        receiptNumber = ord.ReceiptNumber,
                        receiptType = ord.ReceiptType,
                        receiptTypeValue = ord.ReceiptTypeValue,
                        ReceiptCopyCount = ord.ReceiptCopyCount,
                        totalPriceIncludingVat = ord.TotalPriceInclVat,
                        totalPriceExcludingVat = ord.TotalPriceExclVat,
                        totalDiscount = ord.TotalDiscount,
                        averageDiscountPercentage = ord.AverageDiscountPercentage,
                        roundOffAmount = ord.RoundOffAmount,
                        totalPay = ord.TotalPay,
                        totalVat = ord.TotalVat,
                        comments = ord.Comments,
                        orderReference = ord.OrderReference,
                        reportingDate = ord.ReportingDate,
                        isReturn = ord.IsReturn,
                        returnOrderNumber = ord.ReturnOrderNumber,
                        returnOrderUuid = ord.ReturnOrderUuid,
                        returnPaymentDescription = ord.ReturnPaymentDescription,
                        orderHandlingReceiptNumber = ord.OrderHandlingReceiptNumber,
                        isTakeaway = ord.IsTakeaway,
                        createdAt = ord.CreatedDateTime,
                        updatedAt = ord.UpdatedDateTime,
                        order_details = PTDB.OrderDetails.Where(od => od.OrderId == ord.OrderId).OrderBy(od => od.LineNumber).ToList().Select(od => new OrderDetailsDTO
                        {
                            orderId = od.OrderId,
                            lineNumber = od.LineNumber,
                            productId = od.ProductId,
                            productName = od.ProductName,
                            quantity = od.Quantity,
                            productPriceIncludingVat = od.ProductPriceInclVat,
                            productPriceExcludingVat = od.ProductPriceExclVat,
                            totalProductPriceIncludingVat = od.TotalProductPriceInclVat,
                            totalProductPriceExcludingVat = od.TotalProductPriceExclVat,
                            totalVatAmount = od.TotalVatAmount,
                            purchasePrice = od.PurchasePrice,
                            vatrateMultiplier = od.VatRateMultiplier,
                            vatratePercent = od.VatRatePercent,
                            discountPercentage = od.DiscountPercentage,
                            productDiscount = od.ProductDiscount,
                            totalProductDiscount = od.TotalProductDiscount,
                            subTotal = od.SubTotal,
                            vatAmount = od.VatAmount,
                            isCombo = od.IsCombo,
                            comboParentProductId = od.ComboParentProductId,
                            childProductsOnReceipt = od.ChildProductsOnReceipt,
                            cartIndexUuid = od.CartIndexUuid,
                            weightUnit = od.WeightUnit,
                            comment = od.Comment,
                            isProductDefective = od.IsProductDefective
                        }).ToList(),
                        payment_details = PTDB.OrderPayments.Where(op => op.OrderId == ord.OrderId).OrderBy(op => op.LineNumber).ToList().Select(op => new PaymentDTO
                        {
                            orderId = op.OrderId,
                            lineNumber = op.LineNumber,
                            paymentMethodId = op.PaymentMethodId,
                            amount = op.Amount,
                            paidAmount = op.PaidAmount,
                            terminalOperator = op.TerminalOperator,
                            terminalText = op.TerminalText,
                            referenceNumber = op.ReferenceNumber,
                            createdAt = op.CreatedDateTime,
                            updatedAt = op.UpdatedDateTime
                        }).ToList(),
                        customer_info = CustomerDAO.GetCustomerDTO(customer)
                    });
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("OrderDAO", "GetOrder", ex.ToString(), "");
            }
            return ordersList;
        }
}
}
