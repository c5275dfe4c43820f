/*
 * Checks the calls TelreVoClass makes for a till against the server held by the shared
 * SyncEnvironment fixture. Most tests take the last record of a server collection, ask for it with
 * the fixture's token, URL, header and prefix, and compare the answer with that record. xUnit
 * builds a new instance of this class for each test, so the constructor gives every test a new
 * database. Two theories send each call through the Calls table, which turns both response shapes
 * into an Answer. They check that an unknown or empty key is refused with nothing found, and that
 * a bad token is reported as unauthorized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TelreVo;
using TelreVo.DTO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The calls a till makes for its caller (sign-in, licence checks and look-ups), answered by the API stand-in.
    /// </summary>
    public class CallerTests : IClassFixture<SyncEnvironment>
    {
        /// <summary>
        /// H and P go after the URL in every call. They are constants, so the static Calls table
        /// can use them too.
        /// </summary>
        private const string H = SyncEnvironment.Header;
        private const string P = SyncEnvironment.Prefix;

        /// <summary>
        /// IClassFixture shares one fixture with every test of the class, so Sync, Url, Token and
        /// Server are the same in each test.
        /// </summary>
        private readonly SyncEnvironment env;

        public CallerTests(SyncEnvironment env)
        {
            this.env = env;
            // Runs once per test, since the class is built anew for each one.
            SyncEnvironment.NewDatabase();
        }

        /// <summary>
        /// This is the fixture's client, kept across tests; the theories below build a new
        /// TelreVoClass for each call instead.
        /// </summary>
        private TelreVoClass Sync { get { return env.Sync; } }

        /// <summary>
        /// Last throws when the collection is empty, and the cast throws if the last element is not
        /// a JSON object.
        /// </summary>
        private JObject Last(string collection)
        {
            return (JObject)env.Server.Collection(collection).Last();
        }

        [Fact]
        public void SignInGivesATokenTheServerAccepts()
        {
            // The apiUsers record holds the same user name and password that the sign-in call
            // takes.
            var user = Last("apiUsers");

            string token = Sync.ReceiveAccessToken((string)user["username"], (string)user["password"], env.Url);

            // A refused sign-in gives the string "Unauthorized" instead of a token, as the next
            // test shows.
            Assert.NotEqual("Unauthorized", token);
            // The token is proven by using it: the server time call must succeed with it.
            Assert.True(Sync.StartReceiveServerDateTime(token, env.Url, H, P).status);
        }

        [Fact]
        public void SignInWithAWrongPasswordIsUnauthorized()
        {
            var user = Last("apiUsers");

            // Appending "x" keeps the user name valid but makes the password differ from the
            // stored one.
            Assert.Equal("Unauthorized", Sync.ReceiveAccessToken((string)user["username"], (string)user["password"] + "x", env.Url));
        }

        [Theory]
        [InlineData("licence")]
        [InlineData("licencestatus")]
        [InlineData("multilicence")]
        public void LicenceChecksEndInTheRefusal(string call)
        {
            const string key = "LIC-0001";
            // Three paths: VerifyLicense with a POS key, VerifyLicense without one, and
            // VerifyMultiLicense; here the token comes last, unlike in the other calls.
            var response = call == "licence" ? Sync.VerifyLicense(key, "POS-KEY-1", env.Url, H, P, env.Token)
                : call == "licencestatus" ? Sync.VerifyLicense(key, env.Url, H, P, env.Token)
                : Sync.VerifyMultiLicense(key, "POS-KEY-1", env.Url, H, P, env.Token);

            // The refusal is not an authorization failure: status and isUnauthorized are both
            // false, there are two message lines, the first names the key, and clientName comes
            // from the last client_info record.
            Assert.False(response.status);
            Assert.False(response.isUnauthorized);
            Assert.Equal(2, response.message.Length);
            Assert.Contains(key, response.message[0]);
            Assert.Equal((string)Last("client_info")["clientName"], response.clientName);
        }

        [Fact]
        public void UserInfoIsTheUserAskedFor()
        {
            // userId is read as a string to send it and as an int to compare it; the JToken casts
            // convert either way.
            var user = Last("pos_users");

            var response = Sync.ReceiveUserInfo((string)user["userId"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((int)user["userId"], response.pos_user_info.userId);
            Assert.Equal((string)user["userName"], response.pos_user_info.userName);
        }

        [Fact]
        public void ServerDateTimeIsTheServerClock()
        {
            // The range opens one second before the call, so a server time slightly behind the
            // test's clock still passes; the upper bound is read after the call returns.
            var before = DateTime.Now.AddSeconds(-1);

            var response = Sync.StartReceiveServerDateTime(env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.InRange(response.dateTimeBeforeQryExec, before, DateTime.Now);
        }

        [Fact]
        public void PosKeyIsStoredOnTheServer()
        {
            // A new GUID, so this key cannot already be in pos_keys.
            string posKey = Guid.NewGuid().ToString();

            var response = Sync.StartSendSetPosKey(posKey, env.Token, env.Url, H, P);

            Assert.True(response.status);
            // The check is made against the server's collection, not against a field of the
            // response.
            Assert.Contains(env.Server.Collection("pos_keys"), k => (string)k["posKey"] == posKey);
        }

        [Fact]
        public void OrderHandlingInfoIsTheOrderOfTheReceipt()
        {
            var order = Last("orders");

            var response = Sync.ReceiveOrderHandlingInfo((string)order["receiptNumber"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((Guid)order["orderUuid"], response.order_handling_info.orderUuid);
        }

        [Fact]
        public void ParkedOrderInfoIsTheOrderParkedAtTheTable()
        {
            var parked = Last("parked_order_info");
            // The expected order is the first one parked at that table, not the last record
            // itself: if records 1 and 3 are both at table 5, record 1 is expected.
            var expected = env.Server.Collection("parked_order_info").First(o => (int)o["tableId"] == (int)parked["tableId"]);

            // The same tableId is sent as a string here and compared as an int above.
            var response = Sync.ReceiveParkedOrderInfo((string)parked["tableId"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((Guid)expected["parkedOrderUuid"], response.parked_order_info.parkedOrderUuid);
        }

        [Fact]
        public void DepartmentStockIsEveryDepartmentsStockOfTheProduct()
        {
            var product = Last("product_stock_info");
            int productId = (int)product["productId"];
            // Builds "departmentId:stockQuantity" strings in the collection's order, so the
            // assertion checks both the contents and their order; that collection names the
            // product field _productId.
            var expected = env.Server.Collection("department_stock_information").Where(s => (int)s["_productId"] == productId)
                .Select(s => (int)s["departmentId"] + ":" + (decimal)s["stockQuantity"]);

            var response = Sync.ReceiveProductDepartmentStock(productId, env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal(productId, response.productId);
            // productStockControl must echo the stockControl flag of the product in products.
            Assert.Equal((bool)env.Server.Collection("products").First(p => (int)p["productId"] == productId)["stockControl"], response.productStockControl);
            Assert.Equal(expected, response.department_stock_information.Select(s => s.departmentId + ":" + s.stockQuantity));
        }

        [Fact]
        public void ProductStockIsTheStockOfTheProduct()
        {
            var stock = Last("product_stock_info");

            var response = Sync.ReceiveProductStockInfo((int)stock["productId"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((decimal)stock["stockQuantity"], response.stockQuantity);
        }

        [Fact]
        public void GiftCardInfoIsTheCardAskedFor()
        {
            var card = Last("giftcard_info");

            var response = Sync.ReceiveGiftCardInfo((string)card["giftCardNumber"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((string)card["giftCardNumber"], response.giftcard_info.giftCardNumber);
            Assert.Equal((decimal)card["restAmount"], response.giftcard_info.restAmount);
        }

        [Fact]
        public void CreditNoteInfoIsTheNoteAskedFor()
        {
            var note = Last("creditnote_info");

            var response = Sync.ReceiveCreditNotesInfo((string)note["creditNoteNumber"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((string)note["creditNoteNumber"], response.creditnote_info.creditNoteNumber);
            Assert.Equal((decimal)note["restAmount"], response.creditnote_info.restAmount);
        }

        [Fact]
        public void OrderInfoIsTheOrderOfTheReceipt()
        {
            var order = Last("orders");

            var response = Sync.ReceiveOrderInfo((string)order["receiptNumber"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((Guid)order["orderUuid"], response.order_info.orderUuid);
            // The order's lines are compared by count only.
            Assert.Equal(((JArray)order["order_details"]).Count, response.order_info.order_details.Count);
        }

        [Fact]
        public void CustomerInfoIsTheCustomerAskedFor()
        {
            var customer = Last("customers");

            var response = Sync.ReceiveCustomerInfo((string)customer["customerUuid"], env.Token, env.Url, H, P);

            Assert.True(response.status);
            Assert.Equal((Guid)customer["customerUuid"], response.customer_info.customerUuid);
            Assert.Equal((string)customer["name"], response.customer_info.name);
        }

        [Fact]
        public void CheckOutStatusOfTheEmployeeIsKeptForGetCheckOutList()
        {
            var status = Last("check_in_out_info");

            // This response spells its fields Status, IsUnauthorized and Code, unlike ApiResponse.
            var response = Sync.ReceiveCheckOutStatus((int)status["userId"], env.Token, env.Url, H, P);

            Assert.True(response.Status);
            var list = Sync.GetCheckOutList();
            // Single requires the kept check-out list to hold exactly this one entry.
            Assert.Equal((int)status["userId"], list.Single().userId);
            Assert.Equal((bool)status["isCheckIn"], list.Single().isCheckIn);
        }

        // ---- the paths they rest on ----

        /// <summary>What a call answered, in the names both answer shapes share.</summary>
        private class Answer
        {
            /// <summary>
            /// These are the fields shared by ApiResponse, LicenseResponseClass and the check-out
            /// response, so one assertion fits every call.
            /// </summary>
            public bool Status, Unauthorized;
            public int Code;
            public object Data;
        }

        /// <summary>
        /// The data selector picks the found value from the typed response, so "nothing found" can
        /// be tested as Data being null.
        /// </summary>
        private static Answer Of<T>(T response, Func<T, object> data) where T : ApiResponse
        {
            return new Answer { Status = response.status, Unauthorized = response.isUnauthorized, Code = response.code, Data = data(response) };
        }

        private static Answer Of(LicenseResponseClass response)
        {
            // For licence calls, the message lines stand as the data.
            return new Answer { Status = response.status, Unauthorized = response.isUnauthorized, Code = response.code, Data = response.message };
        }

        /// <summary>Each call by its name, asked for a key with a token; Data is what was found (null when nothing).</summary>
        private static readonly Dictionary<string, Func<TelreVoClass, string, string, string, Answer>> Calls =
            new Dictionary<string, Func<TelreVoClass, string, string, string, Answer>>
        {
            { "user", (s, key, token, url) => Of(s.ReceiveUserInfo(key, token, url, H, P), r => r.pos_user_info) },
            { "orderhandling", (s, key, token, url) => Of(s.ReceiveOrderHandlingInfo(key, token, url, H, P), r => r.order_handling_info) },
            { "parkedorder", (s, key, token, url) => Of(s.ReceiveParkedOrderInfo(key, token, url, H, P), r => r.parked_order_info) },
            { "departmentstock", (s, key, token, url) => Of(s.ReceiveProductDepartmentStock(int.Parse(key), token, url, H, P), r => r.department_stock_information) },
            { "productstock", (s, key, token, url) => Of(s.ReceiveProductStockInfo(int.Parse(key), token, url, H, P), r => r.stockQuantity == 0 ? null : (object)r.stockQuantity) }, // no stock reads as 0
            { "giftcard", (s, key, token, url) => Of(s.ReceiveGiftCardInfo(key, token, url, H, P), r => r.giftcard_info) },
            { "creditnote", (s, key, token, url) => Of(s.ReceiveCreditNotesInfo(key, token, url, H, P), r => r.creditnote_info) },
            { "order", (s, key, token, url) => Of(s.ReceiveOrderInfo(key, token, url, H, P), r => r.order_info) },
            { "customer", (s, key, token, url) => Of(s.ReceiveCustomerInfo(key, token, url, H, P), r => r.customer_info) },
            { "poskey", (s, key, token, url) => Of(s.StartSendSetPosKey(key, token, url, H, P), r => null) },
            { "servertime", (s, key, token, url) => Of(s.StartReceiveServerDateTime(token, url, H, P), r => null) },
            { "licence", (s, key, token, url) => Of(s.VerifyLicense(key, "POS-KEY-1", url, H, P, token)) },
            { "licencestatus", (s, key, token, url) => Of(s.VerifyLicense(key, url, H, P, token)) },
            { "multilicence", (s, key, token, url) => Of(s.VerifyMultiLicense(key, "POS-KEY-1", url, H, P, token)) },
            { "checkout", (s, key, token, url) =>
                {
                    // int.Parse throws on a key that is not a number; the theories pass only "999"
                    // and "1" here.
                    var response = s.ReceiveCheckOutStatus(int.Parse(key), token, url, H, P);
                    // Data is the list GetCheckOutList gives after the call, not a field of the
                    // response.
                    return new Answer { Status = response.Status, Unauthorized = response.IsUnauthorized, Code = response.Code, Data = s.GetCheckOutList() };
                } },
        };

        [Theory]
        [InlineData("user", "999", 404)]
        [InlineData("orderhandling", "9-9999", 404)]
        [InlineData("parkedorder", "999", 404)]
        [InlineData("departmentstock", "999", 404)]
        [InlineData("productstock", "999", 404)]
        [InlineData("giftcard", "GC-9999", 404)]
        [InlineData("creditnote", "CN-9999", 404)]
        [InlineData("order", "9-9999", 404)]
        [InlineData("customer", "00000000-0000-0000-0000-000000000000", 404)]
        [InlineData("checkout", "999", 404)]
        [InlineData("poskey", "", 400)]
        public void UnknownOrMissingKeyIsRefusedWithNothingFound(string call, string key, int code)
        {
            // Each case uses a new TelreVoClass, not the fixture's Sync. An empty key to poskey is
            // expected to give 400; every other unknown key gives 404.
            var answer = Calls[call](new TelreVoClass(), key, env.Token, env.Url);

            Assert.False(answer.Status);
            Assert.False(answer.Unauthorized);
            Assert.Equal(code, answer.Code);
            Assert.Null(answer.Data);
        }

        [Theory]
        [InlineData("user")]
        [InlineData("orderhandling")]
        [InlineData("parkedorder")]
        [InlineData("departmentstock")]
        [InlineData("productstock")]
        [InlineData("giftcard")]
        [InlineData("creditnote")]
        [InlineData("order")]
        [InlineData("customer")]
        [InlineData("checkout")]
        [InlineData("poskey")]
        [InlineData("servertime")]
        [InlineData("licence")]
        [InlineData("licencestatus")]
        [InlineData("multilicence")]
        public void BadTokenIsUnauthorized(string call)
        {
            // "1" parses for the calls that need an int key. The token is invalid, so every call,
            // including servertime, which takes no key, must report Unauthorized with no data.
            var answer = Calls[call](new TelreVoClass(), "1", "not-a-token", env.Url);

            Assert.True(answer.Unauthorized);
            Assert.False(answer.Status);
            Assert.Null(answer.Data);
        }
    }
}
