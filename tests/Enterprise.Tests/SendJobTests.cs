/*
 * Exercises each send job of env.Sync against the server at env.Url, whose saved data the tests
 * read back through env.Server.Collection. Each test writes pending rows into the client database
 * through BaseDA, runs one job, and then checks two things: what the server holds, and the sync
 * marks left on the client rows (IsSyncSuccess, FailSyncAttemptCount, SyncAttemptDate). Run and
 * Pending map a job name to its call and to one pending row, so the theories can cover all jobs in
 * RowJobs with one body. The app-log tests write day files to disk, and Dispose deletes them
 * again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using PTEntityModel;
using TelreVo.Common;
using TelreVo.DTO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The send jobs of TelreVoClass: rows written into the client database as the till writes them
    /// (IsSyncSuccess false, no failed attempt), sent to the API stand-in, their sync marks read back.
    /// </summary>
    public class SendJobTests : IClassFixture<SyncEnvironment>, IDisposable
    {
        /// <summary>
        /// Every job call gets these same values. Limit is the batch size of the jobs that take
        /// one, and Hours is the wait before a row at MaxAttempt is tried again.
        /// </summary>
        private const int PosId = SyncEnvironment.PosId, Limit = 10, MaxAttempt = 3, Hours = 1;
        /// <summary>
        /// H and P are passed through unchanged to every job call. Product is checked again in the
        /// server's copy of an order line.
        /// </summary>
        private const string H = SyncEnvironment.Header, P = SyncEnvironment.Prefix, Product = "Coffee";

        /// <summary>
        /// These are the eight job names that Run and Pending understand. The MemberData theories
        /// build one case or more for each name.
        /// </summary>
        private static readonly string[] RowJobs =
        {
            "SendOrder", "SendCustomer", "SendLoginHistory", "SendReceiptCopyCount", "SendWaste", "SendParkedOrder", "SendPosSettings", "SendCashSettlement"
        };

        private readonly SyncEnvironment env;
        /// <summary>
        /// WriteLog adds each log file path here, and Dispose deletes them all.
        /// </summary>
        private readonly List<string> logFiles = new List<string>();

        /// <summary>
        /// xUnit creates a new instance for every test, so NewDatabase runs before each one. The
        /// SyncEnvironment fixture and its server are shared by the whole class.
        /// </summary>
        public SendJobTests(SyncEnvironment env)
        {
            this.env = env;
            SyncEnvironment.NewDatabase();
        }

        public void Dispose()
        {
            // Only the files this test wrote are removed.
            logFiles.ForEach(File.Delete);
        }

        // ---- one test a job ----

        [Fact]
        public void SendOrderSendsEveryPendingOrderWithItsLinesPaymentsAndCustomer()
        {
            // The customer is saved first so that its generated CustomerId exists to put on the
            // first order. The second order has no customer.
            var customer = Add(NewCustomer());
            var orders = new[] { AddOrder(NewOrder(customer.CustomerId)), AddOrder(NewOrder(null)) };
            // This is taken after the inserts, so AssertSent proves that SyncAttemptDate was
            // written by the send itself.
            var before = DateTime.Now;

            var response = env.Sync.SendOrder(PosId, Limit, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            using (var db = new BaseDA())
            {
                foreach (var order in orders)
                {
                    // Each order must end up marked sent, and its server copy must carry the
                    // single line and single payment that AddOrder wrote.
                    var row = db.PTDB.Orders.Single(o => o.OrderId == order.OrderId);
                    AssertSent(row.IsSyncSuccess, row.FailSyncAttemptCount, row.SyncAttemptDate, before);
                    var stored = Stored("orders", "orderUuid", order.OrderUuid);
                    Assert.Equal(order.ReceiptNumber, (string)stored["receiptNumber"]);
                    Assert.Equal(Product, (string)stored["order_details"].Single()["productName"]);
                    Assert.Equal(order.TotalPay, (decimal)stored["payment_details"].Single()["amount"]);
                }
                // No SendCustomer call runs in this test, so the customer of a sent order is
                // expected to be marked sent by SendOrder alone.
                Assert.True(db.PTDB.Customers.Single(c => c.CustomerId == customer.CustomerId).IsSyncSuccess);
            }
            // Only orders[0] has a customer, and its server copy nests it under customer_info.
            Assert.Equal(customer.CustomerUuid.ToString(), (string)Stored("orders", "orderUuid", orders[0].OrderUuid)["customer_info"]["customerUuid"]);
        }

        [Fact]
        public void SendOrderSendsTheCallersOrders()
        {
            // This order exists only as a DTO and is never written to the client database. The
            // overload taking OrdersListClass sends whatever the caller passes.
            var order = new OrderDTO { orderUuid = Guid.NewGuid(), posId = PosId, receiptNumber = "L-" + Guid.NewGuid(), reportingDate = DateTime.Today, createdAt = DateTime.Now, updatedAt = DateTime.Now };

            var response = env.Sync.SendOrder(new OrdersListClass { orderData = new List<OrderDTO> { order } }, Limit, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            Assert.Equal(order.receiptNumber, (string)Stored("orders", "orderUuid", order.orderUuid)["receiptNumber"]);
        }

        [Fact]
        public void SendCustomerSendsEveryPendingCustomer()
        {
            var customers = new[] { Add(NewCustomer()), Add(NewCustomer()) };
            var before = DateTime.Now;

            var response = env.Sync.SendCustomer(Limit, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            using (var db = new BaseDA())
                foreach (var customer in customers)
                {
                    // Each customer is marked sent and is found on the server by its uuid, with
                    // its name intact.
                    var row = db.PTDB.Customers.Single(c => c.CustomerId == customer.CustomerId);
                    AssertSent(row.IsSyncSuccess, row.FailSyncAttemptCount, row.SyncAttemptDate, before);
                    Assert.Equal(customer.CustomerName, (string)Stored("customers", "customerUuid", customer.CustomerUuid)["name"]);
                }
        }

        [Fact]
        public void SendLoginHistorySendsTheLoginAndKeepsTheServerId()
        {
            var login = Add(NewLogin());
            var before = DateTime.Now;

            var response = env.Sync.SendLoginHistory(PosId, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            // The login must arrive with its UserId as posUserId.
            var stored = Stored("login_history", "loginHistoryUuid", login.LoginHistoryUuid);
            Assert.Equal(login.UserId, (int)stored["posUserId"]);
            using (var db = new BaseDA())
            {
                var row = db.PTDB.LoginHistory.Single(l => l.LoginHistoryId == login.LoginHistoryId);
                AssertSent(row.IsSyncSuccess, row.FailSyncAttemptCount, row.SyncAttemptDate, before);
                // The id the server gave the login is expected to be copied back onto the client
                // row.
                Assert.Equal((long)stored["serverLoginHistoryId"], row.ServerLoginHistoryId);
            }
        }

        [Fact]
        public void SendReceiptCopyCountUpdatesTheServersOrderAndMarksItSent()
        {
            // This uses an order that the server already holds, so the job has a server record to
            // update.
            var serverOrder = env.Server.Collection("orders")[0];
            // One more than the server's count makes the change visible. For example, 1 on the
            // server becomes 2 copies sent.
            byte copies = (byte)((int)serverOrder["ReceiptCopyCount"] + 1);
            var order = Add(CopyCountOrder((string)serverOrder["receiptNumber"], copies));

            var response = env.Sync.SendReceiptCopyCount(PosId, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            // The server's copy count must now equal the client's.
            Assert.Equal((int)copies, (int)Stored("orders", "receiptNumber", order.ReceiptNumber)["ReceiptCopyCount"]);
            using (var db = new BaseDA())
                Assert.Equal(2, db.PTDB.Orders.Single(o => o.OrderId == order.OrderId).ReceiptCopyCountSyncStatus);
        }

        [Fact]
        public void SendWasteSendsEveryPendingWaste()
        {
            var wastes = new[] { Add(NewWaste()), Add(NewWaste()) };
            var before = DateTime.Now;

            var response = env.Sync.SendWaste(Limit, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            using (var db = new BaseDA())
                foreach (var waste in wastes)
                {
                    var row = db.PTDB.Waste.Single(w => w.WasteId == waste.WasteId);
                    AssertSent(row.IsSyncSuccess, row.FailSyncAttemptCount, row.SyncAttemptDate, before);
                    // A waste is found on the server by its unique comment, and the server stores
                    // the client WasteId as wasteProductId.
                    Assert.Equal(waste.WasteId, (int)Stored("waste_products", "comment", waste.Comment)["wasteProductId"]);
                }
        }

        [Fact]
        public void SendParkedOrderSendsEveryLineOfTheParkedOrder()
        {
            var parkedOrderUuid = Guid.NewGuid();
            // The two lines share one parkedOrderUuid, with line numbers 1 and 2.
            var lines = new[] { Add(NewParkedLine(parkedOrderUuid, 1)), Add(NewParkedLine(parkedOrderUuid, 2)) };
            var before = DateTime.Now;

            var response = env.Sync.SendParkedOrder(PosId, Limit, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            using (var db = new BaseDA())
                foreach (var line in lines)
                {
                    var row = db.PTDB.ParkedOrders.Single(p => p.Id == line.Id);
                    AssertSent(row.IsSyncSuccess, row.FailSyncAttemptCount, row.SyncAttemptDate, before);
                    // Each line is stored by its own RowNumberUuid and keeps its order uuid and
                    // line number.
                    var stored = Stored("parked_order_info", "rowNumberUuid", line.RowNumberUuid);
                    Assert.Equal(parkedOrderUuid.ToString(), (string)stored["parkedOrderUuid"]);
                    Assert.Equal((int)line.LineNumber, (int)stored["lineNumber"]);
                }
        }

        [Fact]
        public void SendCheckOutStatusChecksTheEmployeeInOrOut()
        {
            var users = env.Server.Collection("pos_users");
            // The first server user acts as seller and the second as the employee being checked.
            int seller = (int)users[0]["userId"], employee = (int)users[1]["userId"];
            // The state is read before the call, so the test holds whichever way the employee
            // starts. The call is expected to flip it.
            bool wasCheckedIn = CheckedIn(employee);

            var response = env.Sync.SendCheckOutStatus(seller, employee, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            Assert.Equal(!wasCheckedIn, CheckedIn(employee));
        }

        [Fact]
        public void SendPosSettingsSendsThePosSettings()
        {
            var settings = Add(NewPosSettings());
            var before = DateTime.Now;

            var response = env.Sync.SendPosSettings(PosId, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            // There is one settings row for each POS, so both the server copy and the client row
            // are looked up by PosId.
            Assert.Equal(settings.ReceiptBottomText, (string)Stored("pos_settings", "posId", PosId)["receiptBottomText"]);
            using (var db = new BaseDA())
            {
                var row = db.PTDB.PosSettings.Single(p => p.PosId == PosId);
                AssertSent(row.IsSyncSuccess, row.FailSyncAttemptCount, row.SyncAttemptDate, before);
            }
        }

        [Fact]
        public void SendCashSettlementSendsEverySettlementWithItsTurnovers()
        {
            var settlements = new[] { Add(NewSettlement()), Add(NewSettlement()) };
            int id = settlements[0].CashSettlementId;
            Add(new CategoryTurnover { CashSettlementId = id, CategoryName = "Drinks", VatRatePercent = 25, Turnover = 80, Vat = 20, TotalProducts = 4 });
            Add(new PaymentMethodTurnover { CashSettlementId = id, PaymentTypeId = 1, PaymentType = "Cash", Amount = 100, NumberOfTransactions = 2 });
            Add(new VatTurnover { CashSettlementId = id, VatRateTitle = "High", VatRatePercent = 25, Turnover = 80, Vat = 20 });
            Add(new ReturnVatTurnover { CashSettlementId = id, VatRateTitle = "Returns", VatRatePercent = 25, Turnover = 8, Vat = 2, TotalProducts = 1 });
            Add(new NetTurnover { CashSettlementId = id, VatRateTitle = "Net", VatRatePercent = 25, Turnover = 72, Vat = 18 });
            Add(new UserTurnover { CashSettlementId = id, UserId = 1, Name = "Anne", Turnover = 80, Vat = 20 });
            Add(new ZReportCounters { CashSettlementId = id, CounterCode = "Z", Counter = 7, Value = 100 });
            var before = DateTime.Now;

            var response = env.Sync.SendCashSettlement(PosId, Limit, MaxAttempt, Hours, env.Token, env.Url, H, P);

            Assert.True(response.Status);
            var stored = Stored("cash_settlements", "comments", settlements[0].Comments);
            Assert.Equal("Drinks", (string)stored["category_turnover"].Single()["categoryName"]);
            Assert.Equal(100m, (decimal)stored["payment_method_turnover"].Single()["amount"]);
            Assert.Equal("High", (string)stored["vat_turnover"].Single()["vatRateTitle"]);
            Assert.Equal("Returns", (string)stored["return_vat_turnover"].Single()["vatRateTitle"]);
            Assert.Equal("Net", (string)stored["net_turnover"].Single()["vatRateTitle"]);
            Assert.Equal("Anne", (string)stored["user_turnover"].Single()["name"]);
            Assert.Equal("Z", (string)stored["zreport_counters"].Single()["counterCode"]);
            Assert.Empty(Stored("cash_settlements", "comments", settlements[1].Comments)["category_turnover"]);
            using (var db = new BaseDA())
            {
                foreach (var settlement in settlements)
                {
                    var row = db.PTDB.CashSettlement.Single(c => c.CashSettlementId == settlement.CashSettlementId);
                    AssertSent(row.IsSyncSuccess, row.FailSyncAttemptCount, row.SyncAttemptDate, before);
                }
                // The server's cashSettlementId is expected back on the client row as
                // ServerCashSettlementId.
                Assert.Equal((int)stored["cashSettlementId"], db.PTDB.CashSettlement.Single(c => c.CashSettlementId == id).ServerCashSettlementId);
            }
        }

        [Fact]
        public void SendClientAppLogSendsTheLogOfTheDay()
        {
            // The time is noon, five days ago. The log file is named after that day.
            var sendTime = DateTime.Today.AddDays(-5).AddHours(12);
            // The text contains " :: Error Message : ", and the stored log is expected to have
            // hasAnyError true.
            string text = WriteLog(sendTime, " :: Error Message : " + Guid.NewGuid());

            var response = env.Sync.SendClientAppLog(PosId, sendTime, new PosClientDetailVM(), env.Token, env.Url, H, P);

            Assert.True(response.Status);
            var stored = Stored("pos_app_log", "logDetails", text);
            Assert.Equal(PosId, (int)stored["posId"]);
            Assert.True((bool)stored["hasAnyError"]);
            // After the send, the AppLog row in SyncDetails must hold exactly the send time.
            Assert.Equal(sendTime, AppLogSyncDate());
        }

        [Fact]
        public void SendClientAppLogFileSendsEachDaySinceTheLastSyncByItsOwnDate()
        {
            // Log files exist for day -12 and day -11, but not for day -10.
            var days = new[] { DateTime.Today.AddDays(-12), DateTime.Today.AddDays(-11) };
            var texts = days.Select(day => WriteLog(day, " :: Information : " + Guid.NewGuid())).ToList();
            SetAppLogSyncDate(days[0].AddHours(15));
            var sendTime = DateTime.Today.AddDays(-10).AddHours(12);   // a day without a log file

            var responses = env.Sync.SendClientAppLogFile(PosId, sendTime, new PosClientDetailVM(), env.Token, env.Url, H, P);

            // There is one response for each day that has a file, keyed by that day. Day -10 has
            // no file and gets no entry.
            Assert.Equal(days, responses.Keys.Select(k => k.Date));
            Assert.All(responses.Values, r => Assert.True(r.Status));
            for (int i = 0; i < days.Length; i++)
                Assert.Equal(LogFileName(days[i]), (string)StoredLog(texts[i])["fileName"]);
            // The sync date moves to the send time even though that day had no file.
            Assert.Equal(sendTime, AppLogSyncDate());
        }

        [Fact]
        public void SendProductStockUpdateAddsTheQuantityToTheServersStock()
        {
            // This takes the first stock row already on the server. Adding 3 to a quantity of q
            // must give q + 3, both in the response and on the server.
            var stock = env.Server.Collection("product_stock_info")[0];
            int productId = (int)stock["productId"];
            decimal quantity = (decimal)stock["stockQuantity"];

            var response = env.Sync.SendProductStockUpdate(productId, 3, Limit, env.Token, env.Url, H, P);

            // This response type spells its flags in lower case (status, stockQuantity), unlike
            // MethodResponse.
            Assert.True(response.status);
            Assert.Equal(quantity + 3, response.stockQuantity);
            Assert.Equal(quantity + 3, (decimal)Stored("product_stock_info", "productId", productId)["stockQuantity"]);
        }

        // ---- the rules the sends rest on ----

        public static IEnumerable<object[]> Refusals()
        {
            // Waste counts no attempt on a refusal: it marks only by the ids the server saved
            return RowJobs.Where(j => j != "SendWaste").SelectMany(j => new[] { new object[] { j, 0 }, new object[] { j, MaxAttempt } });
        }

        /// <summary>
        /// There are two cases for each row job except SendWaste, so fourteen in all.
        /// </summary>
        [Theory, MemberData(nameof(Refusals))]
        public void RefusedSendCountsAFailedAttemptAndStartsAgainAtOneAfterTheMaximum(string job, int attempts)
        {
            // A row with no attempts has no date. A row at MaxAttempt gets a date Hours + 1 ago,
            // so its wait is over and the job picks it up.
            var marks = Pending(job, (byte)attempts, attempts == 0 ? (DateTime?)null : DateTime.Now.AddHours(-Hours - 1));
            var before = DateTime.Now;

            // the stand-in refuses what it does not know: 404 with status false
            var response = Run(job, env.Url + "unknown/");

            // Here the server answered, which is what separates this case from the unanswered ones
            // further down.
            Assert.False(response.Status);
            Assert.Equal(404, response.Code);
            var row = marks();
            Assert.False(row.sent);
            // For example, 0 attempts becomes 1. At the maximum, 3 does not become 4 but restarts
            // at 1.
            Assert.Equal(attempts == MaxAttempt ? 1 : attempts + 1, row.attempts);
            // The attempt date is set to the time of this refusal.
            Assert.InRange(row.date.Value, before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        public static IEnumerable<object[]> Waits()
        {
            // Each row job is tried half an hour before and half an hour after its wait of Hours,
            // giving sixteen cases.
            return RowJobs.SelectMany(j => new[] { new object[] { j, Hours - 0.5, false }, new object[] { j, Hours + 0.5, true } });
        }

        [Theory, MemberData(nameof(Waits))]
        public void RowAtTheMaximumAttemptsIsSentOnlyAfterItsHours(string job, double hoursSinceAttempt, bool sent)
        {
            // The row already has MaxAttempt failed attempts, dated hoursSinceAttempt ago.
            var marks = Pending(job, MaxAttempt, DateTime.Now.AddHours(-hoursSinceAttempt));

            Run(job, env.Url);

            var row = marks();
            Assert.Equal(sent, row.sent);
            // Whether or not it is sent, the count stays at MaxAttempt. So a sent row here keeps
            // 3, unlike the fresh rows AssertSent checks.
            Assert.Equal(MaxAttempt, row.attempts);
        }

        [Theory]
        [InlineData("SendLoginHistory", "LoginHistory")]
        [InlineData("SendReceiptCopyCount", "Orders")]
        [InlineData("SendCashSettlement", "CashSettlement")]
        public void RowOfAnotherPosIsNotSentAfterItsHours(string job, string table)
        {
            // The row is past its wait and would be sent.
            var marks = Pending(job, MaxAttempt, DateTime.Now.AddHours(-Hours - 1));
            using (var db = new BaseDA())
                db.PTDB.Database.ExecuteSqlCommand("UPDATE [" + table + "] SET [PosId] = " + (PosId + 1));

            Run(job, env.Url);

            // The job is expected to skip rows of another POS.
            Assert.False(marks().sent);
        }

        [Fact]
        public void WasteLeftOutOfTheBatchCountsNoAttempt()
        {
            // Two waste rows are pending.
            var wastes = new[] { Pending("SendWaste"), Pending("SendWaste") };

            // A batch size of 1 lets exactly one of the two wastes through.
            Assert.True(env.Sync.SendWaste(1, MaxAttempt, Hours, env.Token, env.Url, H, P).Status);

            Assert.Single(wastes, w => w().sent);
            // The waste left out keeps all its marks untouched: not sent, 0 attempts, no date.
            Assert.Single(wastes, w => w().Equals((false, (byte)0, (DateTime?)null)));
        }

        [Theory]
        [InlineData("SendOrder", "orders", true)]
        [InlineData("SendCustomer", "customers", true)]
        [InlineData("SendWaste", "waste_products", true)]
        [InlineData("SendParkedOrder", "parked_order_info", true)]
        [InlineData("SendCashSettlement", "cash_settlements", true)]
        [InlineData("SendLoginHistory", "login_history", false)]
        [InlineData("SendReceiptCopyCount", "orders", false)]
        [InlineData("SendPosSettings", "pos_settings", false)]
        public void NothingPendingSendsNothing(string job, string collection, bool emptyDataFound)
        {
            // The collection is compared as text before and after, so any row the job adds or
            // changes would fail the test.
            string stored = env.Server.Collection(collection).ToString();

            var response = Run(job, env.Url);

            // The five jobs that take a Limit are expected to report IsEmptyDataFound with Status
            // false. The other three report Status true.
            Assert.Equal(emptyDataFound, response.IsEmptyDataFound);
            Assert.Equal(!emptyDataFound, response.Status);
            Assert.Equal(stored, env.Server.Collection(collection).ToString());
        }

        public static IEnumerable<object[]> Unanswered()
        {
            // without a server the GET of SendReceiptCopyCount gets an empty refusal, which counts an attempt
            return RowJobs.SelectMany(j => j == "SendReceiptCopyCount" ? new[] { new object[] { j, true } }
                : new[] { new object[] { j, true }, new object[] { j, false } });
        }

        [Theory, MemberData(nameof(Unanswered))]
        public void UnansweredSendLeavesTheRowUntouched(string job, bool badToken)
        {
            var marks = Pending(job);

            // A bad token goes to the real server. Otherwise the URL points at a loopback port
            // whose listener was already stopped, so nothing answers.
            var response = badToken ? Run(job, env.Url, "not-a-token") : Run(job, "http://localhost:" + FreePort() + "/");

            Assert.False(response.Status);
            // IsUnauthorized is expected only for the bad token.
            Assert.Equal(badToken, response.IsUnauthorized);
            // With no answer the row keeps its initial marks, and no attempt is counted.
            Assert.Equal((false, (byte)0, (DateTime?)null), marks());
        }

        [Fact]
        public void DayWithoutLogFileDoesNotHoldBackTheDaysAfterIt()
        {
            // a fresh database has never sent a log; the first days after that have no log file
            var day = DateTime.Today.AddDays(-21);
            // This day is the only one with a log file.
            string text = WriteLog(day, " :: Information : " + Guid.NewGuid());
            // The send happens at noon on the day after, and that day has no file.
            var sendTime = day.AddDays(1).AddHours(12);

            var responses = env.Sync.SendClientAppLogFile(PosId, sendTime, new PosClientDetailVM(), env.Token, env.Url, H, P);

            // Only the day with a file gives a response.
            Assert.True(responses.Single().Value.Status);
            Assert.Equal(LogFileName(day), (string)StoredLog(text)["fileName"]);
            Assert.Equal(sendTime, AppLogSyncDate());
        }

        // ---- the jobs and their rows ----

        private MethodResponse Run(string job, string url, string token = null)
        {
            // Callers that do not pass a token send the fixture's valid one.
            token = token ?? env.Token;
            var sync = env.Sync;
            switch (job)
            {
                case "SendOrder": return sync.SendOrder(PosId, Limit, MaxAttempt, Hours, token, url, H, P);
                case "SendCustomer": return sync.SendCustomer(Limit, MaxAttempt, Hours, token, url, H, P);
                case "SendLoginHistory": return sync.SendLoginHistory(PosId, MaxAttempt, Hours, token, url, H, P);
                case "SendReceiptCopyCount": return sync.SendReceiptCopyCount(PosId, MaxAttempt, Hours, token, url, H, P);
                case "SendWaste": return sync.SendWaste(Limit, MaxAttempt, Hours, token, url, H, P);
                case "SendParkedOrder": return sync.SendParkedOrder(PosId, Limit, MaxAttempt, Hours, token, url, H, P);
                case "SendPosSettings": return sync.SendPosSettings(PosId, MaxAttempt, Hours, token, url, H, P);
                // Any name not matched above, including "SendCashSettlement", runs
                // SendCashSettlement.
                default: return sync.SendCashSettlement(PosId, Limit, MaxAttempt, Hours, token, url, H, P);
            }
        }

        /// <summary>Writes one pending row of the job; gives a reader of its sync marks.</summary>
        private Func<(bool sent, byte attempts, DateTime? date)> Pending(string job, byte attempts = 0, DateTime? attemptDate = null)
        {
            // Each case writes one row that the job sees as pending, with the given attempt count
            // and date. It returns a reader that fetches that row's marks fresh each time it is
            // called.
            switch (job)
            {
                case "SendOrder":
                    {
                        var order = NewOrder(null);
                        order.FailSyncAttemptCount = attempts;
                        order.SyncAttemptDate = attemptDate;
                        int id = AddOrder(order).OrderId;
                        return Marks(db => db.Orders.Single(o => o.OrderId == id), o => (o.IsSyncSuccess, o.FailSyncAttemptCount, o.SyncAttemptDate));
                    }
                case "SendCustomer":
                    {
                        var customer = NewCustomer();
                        customer.FailSyncAttemptCount = attempts;
                        customer.SyncAttemptDate = attemptDate;
                        int id = Add(customer).CustomerId;
                        return Marks(db => db.Customers.Single(c => c.CustomerId == id), c => (c.IsSyncSuccess, c.FailSyncAttemptCount, c.SyncAttemptDate));
                    }
                case "SendLoginHistory":
                    {
                        var login = NewLogin();
                        login.FailSyncAttemptCount = attempts;
                        login.SyncAttemptDate = attemptDate;
                        long id = Add(login).LoginHistoryId;
                        return Marks(db => db.LoginHistory.Single(l => l.LoginHistoryId == id), l => (l.IsSyncSuccess, l.FailSyncAttemptCount, l.SyncAttemptDate));
                    }
                case "SendReceiptCopyCount":
                    {
                        // The order carries the receipt number of an order the server already has,
                        // so the copy count has a target to update.
                        var order = CopyCountOrder((string)env.Server.Collection("orders")[0]["receiptNumber"], 2);
                        order.FailSyncAttemptCount = attempts;
                        order.SyncAttemptDate = attemptDate;
                        int id = Add(order).OrderId;
                        // IsSyncSuccess is already true on this row, so "sent" here means
                        // ReceiptCopyCountSyncStatus reached 2.
                        return Marks(db => db.Orders.Single(o => o.OrderId == id), o => (o.ReceiptCopyCountSyncStatus == 2, o.FailSyncAttemptCount, o.SyncAttemptDate));
                    }
                case "SendWaste":
                    {
                        var waste = NewWaste();
                        waste.FailSyncAttemptCount = attempts;
                        waste.SyncAttemptDate = attemptDate;
                        int id = Add(waste).WasteId;
                        return Marks(db => db.Waste.Single(w => w.WasteId == id), w => (w.IsSyncSuccess, w.FailSyncAttemptCount, w.SyncAttemptDate));
                    }
                case "SendParkedOrder":
                    {
                        var line = NewParkedLine(Guid.NewGuid(), 1);
                        line.FailSyncAttemptCount = attempts;
                        line.SyncAttemptDate = attemptDate;
                        int id = Add(line).Id;
                        return Marks(db => db.ParkedOrders.Single(p => p.Id == id), p => (p.IsSyncSuccess, p.FailSyncAttemptCount, p.SyncAttemptDate));
                    }
                case "SendPosSettings":
                    {
                        var settings = NewPosSettings();
                        settings.FailSyncAttemptCount = attempts;
                        settings.SyncAttemptDate = attemptDate;
                        Add(settings);
                        // There is only one settings row per POS, so it is read back by PosId
                        // rather than by an id.
                        return Marks(db => db.PosSettings.Single(p => p.PosId == PosId), p => (p.IsSyncSuccess, p.FailSyncAttemptCount, p.SyncAttemptDate));
                    }
                default:
                    {
                        var settlement = NewSettlement();
                        settlement.FailSyncAttemptCount = attempts;
                        settlement.SyncAttemptDate = attemptDate;
                        int id = Add(settlement).CashSettlementId;
                        return Marks(db => db.CashSettlement.Single(c => c.CashSettlementId == id), c => (c.IsSyncSuccess, c.FailSyncAttemptCount, c.SyncAttemptDate));
                    }
            }
        }

        private static Func<(bool sent, byte attempts, DateTime? date)> Marks<T>(Func<PTEntities, T> find, Func<T, (bool, byte, DateTime?)> marks)
        {
            // Each call opens a new BaseDA, so the marks come from the database as they are now
            // and not from entities tracked earlier.
            return () =>
            {
                using (var db = new BaseDA())
                    return marks(find(db.PTDB));
            };
        }

        /// <summary>
        /// The row is saved at once. Entity Framework fills store-generated keys into the row on
        /// SaveChanges, so callers can read ids from the returned object.
        /// </summary>
        private static T Add<T>(T row) where T : class
        {
            using (var db = new BaseDA())
            {
                db.PTDB.Set<T>().Add(row);
                db.PTDB.SaveChanges();
            }
            return row;
        }

        /// <summary>Adds the order with one line and its payment.</summary>
        private static Orders AddOrder(Orders order)
        {
            // The order must be saved first so that its OrderId exists for the line and the
            // payment.
            Add(order);
            // Quantity 2 at 25 including VAT gives 50, which matches the totals NewOrder puts on
            // the order.
            Add(new OrderDetails
            {
                OrderId = order.OrderId, LineNumber = 1, ProductId = 1, ProductName = Product, Quantity = 2, ProductPriceInclVat = 25, ProductPriceExclVat = 20,
                TotalProductPriceInclVat = 50, TotalProductPriceExclVat = 40, TotalVatAmount = 10, VatRateMultiplier = 1.25, VatRatePercent = 25, SubTotal = 50, VatAmount = 5
            });
            // The payment equals TotalPay, which the test at the top checks on the server as the
            // amount.
            Add(new OrderPayments { OrderId = order.OrderId, LineNumber = 1, PaymentMethodId = 1, Amount = order.TotalPay, PaidAmount = order.TotalPay, CreatedDateTime = order.CreatedDateTime, UpdatedDateTime = order.CreatedDateTime });
            return order;
        }

        private static Orders NewOrder(int? customerId)
        {
            return new Orders
            {
                OrderUuid = Guid.NewGuid(), PosId = PosId, PosUserId = 1, CustomerId = customerId, ReceiptNumber = "T-" + Guid.NewGuid(), TotalPriceInclVat = 50, TotalPriceExclVat = 40,
                TotalPay = 50, TotalVat = 10, ReportingDate = DateTime.Today, CreatedDateTime = DateTime.Now, UpdatedDateTime = DateTime.Now
            };
        }

        /// <summary>A sent order whose receipt was printed again: its copy count waits to be sent.</summary>
        private static Orders CopyCountOrder(string receiptNumber, byte copies)
        {
            var order = NewOrder(null);
            order.ReceiptNumber = receiptNumber;
            order.ReceiptCopyCount = copies;
            // Status 1 is the pending copy-count state. The tests expect 2 after a successful
            // send.
            order.ReceiptCopyCountSyncStatus = 1;
            // The row is already marked sent, so only its copy count is waiting.
            order.IsSyncSuccess = true;
            return order;
        }

        private static Customers NewCustomer()
        {
            var uuid = Guid.NewGuid();
            // The uuid in the name makes each customer's name unique.
            return new Customers { CustomerUuid = uuid, CustomerName = "Customer " + uuid, IsActive = true, CreatedDateTime = DateTime.Now, CreatedBy = 1 };
        }

        private static LoginHistory NewLogin()
        {
            // The login window ends in the past: logged in two hours ago and out one hour ago.
            return new LoginHistory { LoginHistoryUuid = Guid.NewGuid(), UserId = 1, PosId = PosId, LoginDateTime = DateTime.Now.AddHours(-2), LogoutDateTime = DateTime.Now.AddHours(-1) };
        }

        private static Waste NewWaste()
        {
            // The comment carries a Guid because tests find the waste on the server by its
            // comment.
            return new Waste { ProductId = 1, ProductName = Product, Quantity = 1, PurchasePrice = 6, DefectType = "Broken", Comment = "Waste " + Guid.NewGuid(), PosId = PosId, CreatedBy = 1, CreatedDateTime = DateTime.Now };
        }

        private static ParkedOrders NewParkedLine(Guid parkedOrderUuid, byte lineNumber)
        {
            return new ParkedOrders
            {
                ParkedOrderUuid = parkedOrderUuid, RowNumberUuid = Guid.NewGuid(), CartIndexUuid = Guid.NewGuid(), TableId = 1, PosId = PosId, LineNumber = lineNumber, ProductId = 1,
                ProductName = Product, Quantity = 1, ProductPriceInclVat = 25, ProductPriceExclVat = 20, TotalProductPriceInclVat = 25, TotalProductPriceExclVat = 20, TotalVatAmount = 5,
                SubTotal = 25, VatRateMultiplier = 1.25, IsActive = true, CreatedBy = 1, CreatedDateTime = DateTime.Now
            };
        }

        private static PosSettings NewPosSettings()
        {
            // The bottom text is unique, so the test can tell this send apart from data already on
            // the server.
            return new PosSettings { PosId = PosId, ReceiptBottomText = "Thank you " + Guid.NewGuid(), CreatedDateTime = DateTime.Now, CreatedBy = 1 };
        }

        private static CashSettlement NewSettlement()
        {
            // Comments carries a Guid because tests find each settlement on the server by it.
            return new CashSettlement { PosId = PosId, UserId = 1, UserName = "Anne", CashSettlementDate = DateTime.Now, CreatedDateTime = DateTime.Now, IsZReport = true, Comments = "Z " + Guid.NewGuid(), SumTurnover = 80, SumVat = 20 };
        }

        // ---- reading back ----

        private static void AssertSent(bool isSyncSuccess, byte attempts, DateTime? attemptDate, DateTime before)
        {
            // A sent row has IsSyncSuccess true and its attempt count back at 0.
            Assert.True(isSyncSuccess);
            Assert.Equal(0, attempts);
            // One second of slack is allowed on each side of the window. A null date makes .Value
            // throw, which fails the test.
            Assert.InRange(attemptDate.Value, before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        /// <summary>The one row of a stand-in collection with that value.</summary>
        private JObject Stored(string collection, string field, object value)
        {
            // Both sides are compared as strings, so a Guid, int or string value all work. Single
            // fails the test if no row matches, or more than one does.
            return env.Server.Collection(collection).OfType<JObject>().Single(r => (string)r[field] == value.ToString());
        }

        private JObject StoredLog(string text)
        {
            // The server keeps a log's text as Base64 in posErrorLogData. It is decoded as UTF-8
            // and matched against the text WriteLog wrote.
            return env.Server.Collection("error_logs").OfType<JObject>()
                .Single(l => Encoding.UTF8.GetString(Convert.FromBase64String((string)l["posErrorLogData"])) == text);
        }

        private bool CheckedIn(int userId)
        {
            // A user counts as checked in if any row for that user has isCheckIn true.
            return env.Server.Collection("check_in_out_info").OfType<JObject>().Any(r => (int)r["userId"] == userId && (bool)r["isCheckIn"]);
        }

        // ---- the day's log files ----

        private static string LogFileName(DateTime day)
        {
            // Invariant culture keeps the yyyyMMdd digits Gregorian and independent of the
            // machine's culture.
            return "AppLog_" + day.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>Writes the day's log file where TelreVo.Common.AppLog keeps it.</summary>
        private string WriteLog(DateTime day, string text)
        {
            // The file goes under ApplicationPath in AppLog, named by its day with a .log
            // extension.
            string file = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", LogFileName(day) + ".log");
            // The AppLog folder may not exist yet, so it is created before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            logFiles.Add(file);
            // The text is returned so the test can find the same log on the server afterwards.
            return text;
        }

        private static void SetAppLogSyncDate(DateTime date)
        {
            using (var db = new BaseDA())
            {
                // Exactly one SyncDetails row named "AppLog" must exist, or Single throws.
                db.PTDB.SyncDetails.Single(s => s.TableName == "AppLog").LastSyncDate = date;
                db.PTDB.SaveChanges();
            }
        }

        private static DateTime? AppLogSyncDate()
        {
            using (var db = new BaseDA())
                return db.PTDB.SyncDetails.Single(s => s.TableName == "AppLog").LastSyncDate;
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port. It is read and then
            // released, so nothing is listening on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
