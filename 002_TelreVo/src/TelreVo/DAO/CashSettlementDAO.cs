/*
 * Reads and updates the local cash settlement records that a point-of-sale terminal still has to
 * send to a server. GetCashSettlementByPosId picks one POS's unsynced settlements, oldest first,
 * with their category, payment, VAT, return VAT, Z-report counter, user and net turnover rows, and
 * packs them into DTOs. After each send, UpdateCashSettlementSyncStatus writes the server's answer
 * back to the row. The fail counter and attempt time it writes are the fields the selection query
 * reads to decide whether and when that row is offered again. Both methods open their own BaseDA
 * context and log errors instead of rethrowing them.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System;
using System.Linq;
using PTEntityModel;
using TelreVo.DTO;
using TelreVo.Common;
using System.Data;

namespace TelreVo.DAO
{
    public class CashSettlementDAO : BaseDA
    {
        public CashSettlementDAO()
        { }

        /// <summary>
        /// Returns at most totalCashSettlementToSync settlements for posId that are not yet synced.
        /// A row qualifies while its FailSyncAttemptCount is below maximumFailSyncAttemptCount.
        /// Once the count equals the maximum, the row qualifies again only after syncAttemptInHours
        /// have passed since SyncAttemptDate. Example with a maximum of 3 and 2 hours: counts 0, 1
        /// and 2 are offered on every call, while count 3 is offered only two hours after its last
        /// attempt. Rows with a count above the maximum match neither branch and are never
        /// returned.
        /// </summary>
        public CashSettlementListClass GetCashSettlementByPosId(int posId, int totalCashSettlementToSync, int maximumFailSyncAttemptCount, int syncAttemptInHours)
        {
            CashSettlementListClass cashSettlement = new CashSettlementListClass();
            List<CashSettlementDTO> cashSettlementList = null;
            try
            {
                using (var _context = new BaseDA())
                {
                    
                    // The filter and ordering run in the database, with DbFunctions.AddHours doing
                    // the date arithmetic in SQL. After AsEnumerable, the projection runs in
                    // memory, row by row. Each nested ToList then sends its own query through the
                    // same _context for that settlement's child rows. Take comes after the
                    // projection on a lazy sequence, so child queries run only for the first
                    // totalCashSettlementToSync settlements in date order.
                    var cashSettlementQuery = _context.PTDB.CashSettlement.Where
                    (cs => cs.PosId == posId && ((cs.FailSyncAttemptCount < maximumFailSyncAttemptCount && cs.IsSyncSuccess == false) ||   
                    (cs.FailSyncAttemptCount == maximumFailSyncAttemptCount && System.DateTime.Now >= DbFunctions.AddHours(cs.SyncAttemptDate,syncAttemptInHours) &&  cs.IsSyncSuccess == false))).OrderBy(cs => cs.CashSettlementDate)
                    .AsEnumerable().Select(cs => new CashSettlementDTO()
                    {
                        cashSettlementId = cs.CashSettlementId,
                        cashSettlementNumber = cs.CashSettlementNumber,
                        openingBalance = cs.OpeningBalance,
                        calculatedCashBalance = cs.CalculatedCashBalance,
                        countedCash = cs.CountedCash,
                        differenceInCashBalance = cs.DifferenceInCashBalance,
                        nightSafeCash = cs.NightSafeCash,
                        remainingCash = cs.RemainingCash,
                        cashWithdraw = cs.CashWithdraw,
                        issuedGiftCards = cs.IssuedGiftCards,
                        issuedGiftCardsTransactions = cs.IssuedGiftCardsTransactions,
                        issuedCreditNotesTransactions = cs.IssuedCreditNotesTransactions,
                        issuedCreditNotes = cs.IssuedCreditNotes,
                        signDate = cs.SignDate == null ? null : ((DateTime)cs.SignDate).Date.ToString("yyyy-MM-dd"),
                        signTime = cs.SignTime,
                        cashSettlementDate = cs.CashSettlementDate,
                        createdDateTime = cs.CreatedDateTime,
                        comments = cs.Comments,
                        posId = cs.PosId,
                        posUserId = cs.UserId,
                        userName = cs.UserName,
                        totalRoundOff = cs.TotalRoundOff,                        
                        sumTerminal = cs.SumTerminal,
                        sumTerminalManual = cs.SumTerminalManual,
                        sumTurnover = cs.SumTurnover,
                        sumVat = cs.SumVat,
                        sumReturnTurnover = cs.SumReturnTurnover,
                        sumReturnVat = cs.SumReturnVat,
                        terminalResponse = cs.TerminalResponse,
                        IsZReport = cs.IsZReport,
                        grandTotalSales = cs.GrandTotalSales,
                        grandTotalReturns = cs.GrandTotalReturns,
                        grandTotalNet = cs.GrandTotalNet,
                        sumNetTurnover = cs.SumNetTurnover,
                        sumNetVat = cs.SumNetVat,
                        category_turnover = _context.PTDB.CategoryTurnover.Where
                                            (ct =>
                                              ct.CashSettlementId == cs.CashSettlementId)
                                              .Select(ct => new CategoryTurnoverDTO()
                                              {
                                                  cashSettlementId = ct.CashSettlementId,
                                                  categoryId = ct.CategoryId,
                                                  categoryName = ct.CategoryName,
                                                  vatRatePercent = (float)ct.VatRatePercent,
                                                  turnoverExclVat = ct.Turnover,
                                                  vat = ct.Vat,
                                                  totalProducts = ct.TotalProducts
                                              }).ToList(),
                        payment_method_turnover = _context.PTDB.PaymentMethodTurnover.Where
                            (pt => pt.CashSettlementId == cs.CashSettlementId)
                            .Select(pt => new PaymentMethodTurnoverDTO()
                            {
                                cashSettlementId = pt.CashSettlementId,
                                paymentTypeId = pt.PaymentTypeId,
                                paymentType = pt.PaymentType,
                                amount = pt.Amount,
                                numberOfTransactions = pt.NumberOfTransactions
                            }).ToList(),
                        vat_turnover = _context.PTDB.VatTurnover.Where
                                            (vt => vt.CashSettlementId == cs.CashSettlementId)
                                            .Select(vt => new VatTurnoverDTO()
                                            {
                                                cashSettlementId = vt.CashSettlementId,
                                                vatRateTitle = vt.VatRateTitle,
                                                vatRatePercent = (float)vt.VatRatePercent,
                                                turnoverExclVat = vt.Turnover,
                                                vat = vt.Vat
                                            }).ToList(),
                        return_vat_turnover = _context.PTDB.ReturnVatTurnover.Where
                                                (rvt => rvt.CashSettlementId == cs.CashSettlementId)
                                                .Select(rvt => new ReturnVatTurnoverDTO()
                                                {
                                                    cashSettlementId = rvt.CashSettlementId,
                                                    vatRateTitle = rvt.VatRateTitle,
                                                    vatRatePercent = (float)rvt.VatRatePercent,
                                                    turnoverExclVat = rvt.Turnover,
                                                    vat = rvt.Vat,
                                                    totalProducts = rvt.TotalProducts
                                                }).ToList(),
                        zreport_counters = _context.PTDB.ZReportCounters.Where
                                                (zrc => zrc.CashSettlementId == cs.CashSettlementId)
                                                .Select(zrc => new ZReportCounterDTO()
                                                {
                                                    cashSettlementId = zrc.CashSettlementId,
                                                    counterCode = zrc.CounterCode,
                                                    counter = zrc.Counter,                                                                
                                                    value = zrc.Value,
                                                }).ToList(),
                        user_turnover = _context.PTDB.UserTurnover.Where
                                        (ut =>
                                        ut.CashSettlementId == cs.CashSettlementId)
                                        .Select(ut => new UserTurnoverDTO()
                                        {
                                            cashSettlementId = ut.CashSettlementId,
                                            userId = ut.UserId,
                                            name = ut.Name,
                                            turnoverExclVat = ut.Turnover,
                                            vat = ut.Vat
                                        }).ToList(),
                        net_turnover = _context.PTDB.NetTurnover.Where(nt => nt.CashSettlementId == cs.CashSettlementId)
                                        .Select(nt => new NetTurnoverDTO()
                                        {
                                            cashSettlementId = nt.CashSettlementId,
                                            vatRateTitle = nt.VatRateTitle,
                                            vatRatePercent = (float)nt.VatRatePercent,
                                            turnoverExclVat = nt.Turnover,
                                            vat = nt.Vat
                                        }).ToList()
                    }).Take(totalCashSettlementToSync);
                    // The query is materialized here, inside the using block, because the lazy
                    // projection and its nested child queries need _context to still be open.
                    cashSettlementList = cashSettlementQuery.ToList();
                }
                // cashSettlementData is set only when the query completes. If any catch below
                // runs, the caller gets the container as it was constructed, without this list.
                if (cashSettlementList != null)
                {
                    cashSettlement.cashSettlementData = cashSettlementList;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // Logs one line for every failing property of every entity in the validation
                // exception, tagged (1) so it can be told apart from the other handlers.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("CashSettlementDAO", "GetCashSettlementByPosId(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                // The numbered tags (2), (3) and (4) show in the log which exception type was
                // caught. The order matters: the more specific Entity Framework exceptions must
                // come before the general Exception handler.
                AppLog.Error("CashSettlementDAO", "GetCashSettlementByPosId(2)", ex.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("CashSettlementDAO", "GetCashSettlementByPosId(3)", ex.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("CashSettlementDAO", "GetCashSettlementByPosId(4)", ex.ToString(), "");
            }
            // The method never throws to its caller. A failure can only be seen in the log and in
            // the missing data on the returned object.
            return cashSettlement;
        }

        /// <summary>
        /// Records the outcome of one send attempt for the settlement with cashSettlementId.
        /// Returns true if the lookup and save complete without an exception, and false if any
        /// exception is caught and logged. maxAttempt should match the maximumFailSyncAttemptCount
        /// given to the selection query so that the reset below lines up with its waiting rule.
        /// </summary>
        public bool UpdateCashSettlementSyncStatus(CashSettlementReponse syncCashSettlementResponse, int cashSettlementId, int maxAttempt)
        {
            bool syncUpdate = false;
            try
            {
                using (BaseDA _context = new BaseDA())
                {
                    // SingleOrDefault throws if more than one row has this id, and that ends in
                    // the catch with a false result. If no row has the id, nothing is changed or
                    // saved.
                    var cs = _context.PTDB.CashSettlement.Where(c=>c.CashSettlementId== cashSettlementId).SingleOrDefault();
                    if (cs != null)
                    {
                        // On success the row is marked synced and stores the id the server
                        // assigned. Its fail counter is left as it was, because synced rows are
                        // excluded from the query by IsSyncSuccess alone.
                        if (syncCashSettlementResponse.status)
                        {
                            cs.IsSyncSuccess = true;
                            cs.ServerCashSettlementId = syncCashSettlementResponse.cashSettlementId;
                        }
                        else
                        {
                            // ***** sets the sync attempt count back to 1 if it reaches maximum number of fail attempts 
                            
                            if (cs.FailSyncAttemptCount == maxAttempt)
                                cs.FailSyncAttemptCount = 1;
                            else
                                cs.FailSyncAttemptCount = Convert.ToByte(cs.FailSyncAttemptCount + 1); 
                        }
                        // The attempt time is written on every outcome, so the waiting period for
                        // rows at the maximum count always starts from the latest attempt.
                        // SaveChanges writes this update together with the status or counter
                        // change above.
                        cs.SyncAttemptDate = System.DateTime.Now;
                        _context.PTDB.SaveChanges();
                    }
                }
                // This is reached even when no row matched cashSettlementId, so true means only
                // that nothing threw. Convert.ToByte can throw OverflowException if the counter
                // would pass 255, which the catch turns into false.
                syncUpdate = true;
            }
            catch (Exception ex)
            {                
                AppLog.Error("CashSettlementDAO", "UpdateCashSettlementSyncStatus", ex.ToString(), "");
            }
            return syncUpdate;
        }

    }
}
