// Stand-in for the product's sync API server (PT-Server): a plain working replacement.
// The endpoints the sync client calls: tables for the list, info and sync kinds, a few handlers for the rest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PTServer
{
    public partial class ApiServer
    {
        /// <summary>List endpoints: path -> collection, sent under the same name as the client's list property.</summary>
        private static readonly Dictionary<string, string> Lists = new Dictionary<string, string>
        {
            { "api/v1/pos/list", "pos_details" },
            { "api/v1/paymenttypes/list", "payment_types" },
            { "api/v1/supportcontactdetails/list", "support_contact_details" },
            { "api/v1/customer/list", "customers" },
            { "api/v1/zipcode/list", "zipcodes" },
            { "api/v1/pospermission/list", "pos_permissions" },
            { "api/v1/posusergroup/list", "pos_user_groups" },
            { "api/v1/posusergrouppermission/list", "pos_user_group_permission" },
            { "api/v1/posuser/list", "pos_users" },
            { "api/v1/category/list", "categories" },
            { "api/v1/variantgroup/list", "variant_groups" },
            { "api/v1/variantgroupvalues/list", "variant_group_values" },
            { "api/v1/vatrate/list", "vat_rates" },
            { "api/v1/brand/list", "brands" },
            { "api/v1/suppliers/list", "suppliers" },
            { "api/v1/suppliercontactperson/list", "supplier_contact_persons" },
            { "api/v1/productunit/list", "product_units" },
            { "api/v1/product/list", "products" },
            { "api/v1/tilefolder/list", "tile_folder" },
            { "api/v1/tilegroup/list", "tile_group" },
            { "api/v1/tile/list", "tiles" },
            { "api/v1/tileproduct/list", "tile_products" },
            { "api/v1/room/list", "room_list" },
            { "api/v1/table/list", "table_list" },
            { "api/v1/allproductstock/list", "product_stock_info" },
            { "api/v1/parkedposorders/list", "parked_order_info" },
            { "api/v1/department/list", "department_list" },
            { "api/v1/campaign/list", "campaigns" },
            { "api/v1/superadmin/settings/list", "superadmin_settings" },
            { "api/v1/posmodules/list", "pos_modules" },
        };

        private class InfoSpec
        {
            public string Collection, Property, Param, Field;
            public bool Many;
        }

        /// <summary>Info endpoints: the row(s) whose Field equals the query parameter (or the API user's own value).</summary>
        private static readonly Dictionary<string, InfoSpec> Infos = new Dictionary<string, InfoSpec>
        {
            { "api/v1/client/info", Info("client_info", "client_info", "clientId", "clientId") },
            { "api/v1/department/info", Info("department_list", "department_info", "departmentId", "departmentId") },
            { "api/v1/posuser/info", Info("pos_users", "pos_user_info", "posUserId", "userId") },
            { "api/v1/order/info", Info("orders", "order_info", "receiptNumber", "receiptNumber") },
            { "api/v1/orderhandling/info", Info("orders", "order_handling_info", "receiptNumber", "receiptNumber") },
            { "api/v1/parkorders/info", Info("parked_order_info", "parked_order_info", "tableId", "tableId") },
            { "api/v1/giftcard/info", Info("giftcard_info", "giftcard_info", "giftCardNumber", "giftCardNumber") },
            { "api/v1/creditnote/info", Info("creditnote_info", "creditnote_info", "creditNoteNumber", "creditNoteNumber") },
            { "api/v1/customer/info", Info("customers", "customer_info", "customerUuid", "customerUuid") },
            // The property names a field of the row: that value is sent, not the row.
            { "api/v1/productstock/info", Info("product_stock_info", "stockQuantity", "productId", "productId") },
            { "api/v1/checkinout/info", Info("check_in_out_info", "check_in_out_info", "employeeId", "userId", true) },
        };

        private class SyncSpec
        {
            public string BodyProperty, Collection, Key, ServerId, CopyFromBody;
            public Func<List<JObject>, JObject> Reply = rows => new JObject();
        }

        /// <summary>Sync endpoints: the items of BodyProperty are stored (replacing the row with the same Key).</summary>
        private static readonly Dictionary<string, SyncSpec> Syncs = new Dictionary<string, SyncSpec>
        {
            { "api/v2/orders/sync", new SyncSpec { BodyProperty = "orderData", Collection = "orders", Key = "orderUuid",
                Reply = rows => new JObject { ["orderUuid"] = rows[0]["orderUuid"] } } },
            { "api/v2/customers/sync", new SyncSpec { BodyProperty = "customerData", Collection = "customers",
                Key = "customerUuid", ServerId = "customerId",
                Reply = rows => new JObject { ["customer_id"] = rows[0]["customerId"], ["customer_uuid"] = rows[0]["customerUuid"] } } },
            { "api/v2/posuser/loginactivity", new SyncSpec { BodyProperty = "posUserActivity", Collection = "login_history",
                Key = "loginHistoryUuid", ServerId = "serverLoginHistoryId",
                Reply = rows => new JObject { ["serverLoginHistoryId"] = rows[0]["serverLoginHistoryId"] } } },
            { "api/v1/waste/products/sync", new SyncSpec { BodyProperty = "wasteProductsData", Collection = "waste_products",
                Reply = rows => new JObject { ["saved_waste_product_ids"] = new JArray(rows.Select(r => r["wasteProductId"])) } } },
            { "api/v2/parkorders/sync", new SyncSpec { BodyProperty = "parkedOrderData", Collection = "parked_order_info",
                Key = "rowNumberUuid", Reply = rows => new JObject { ["parkedOrderUuid"] = rows[0]["parkedOrderUuid"] } } },
            { "api/v2/possettings/sync", new SyncSpec { BodyProperty = "posSettingsData", Collection = "pos_settings", Key = "posId" } },
            { "api/v2/cashsettlement/sync", new SyncSpec { BodyProperty = "cashSettlementData", Collection = "cash_settlements",
                ServerId = "cashSettlementId", Reply = rows => new JObject { ["cashSettlementId"] = rows[0]["cashSettlementId"] } } },
            { "api/v1/pos/log/details", new SyncSpec { BodyProperty = "pos_app_log", Collection = "pos_app_log", CopyFromBody = "posId" } },
        };

        /// <summary>Lists inside a synced row that are also kept in a collection of their own (gift cards, credit notes of orders).</summary>
        private static readonly string[][] Nested =
        {
            new[] { "giftcard_info", "giftCardNumber" },
            new[] { "creditnote_info", "creditNoteNumber" },
        };

        private static InfoSpec Info(string collection, string property, string param, string field, bool many = false)
        {
            return new InfoSpec { Collection = collection, Property = property, Param = param, Field = field, Many = many };
        }

        private JObject Dispatch(string path, Call call)
        {
            string collection;
            InfoSpec info;
            SyncSpec sync;
            if (Lists.TryGetValue(path, out collection))
                return List(collection, call);
            if (Infos.TryGetValue(path, out info))
                return Find(info, call);
            if (Syncs.TryGetValue(path, out sync))
                return Store(sync, call);
            switch (path)
            {
                case "api/v1/license/validate":
                case "api/v2/license/validate":
                case "api/v1/license/status":
                    return Licence(call);
                case "api/v1/server/datetime":
                    return Ok(call, 0);
                case "api/v1/pos/setkey":
                    return SetPosKey(call);
                case "api/v1/productstock/update":
                    return UpdateStock(call);
                case "api/v1/receiptcopycount/update":
                    return UpdateReceiptCopyCount(call);
                case "api/v1/departmentproductstock/info":
                    return DepartmentStock(call);
                case "api/v2/checkinout/update":
                    return CheckInOut(call);
                case "api/v1/pos/save/errorlog":
                    return SaveErrorLog(call);
                default:
                    call.HttpStatus = 404;
                    return Refuse(call, 404, "Unknown endpoint: " + path);
            }
        }

        private JObject List(string collection, Call call)
        {
            int offset = 0, limit = int.MaxValue;
            if (call.Query["fromDate"] != null && call.FromDate == DateTime.MinValue)
                return Refuse(call, 400, "fromDate must be written " + DateFormat);
            if ((call.Query["offset"] != null && !int.TryParse(call.Query["offset"], out offset)) || offset < 0
                || (call.Query["limit"] != null && !int.TryParse(call.Query["limit"], out limit)) || limit < 1)
                return Refuse(call, 400, "offset and limit must be whole numbers (offset >= 0, limit >= 1)");

            IEnumerable<JObject> rows = Rows(collection).OfType<JObject>().Where(r => Changed(r) >= call.FromDate);
            // Other query parameters that name a field of the rows filter on it (0 means all).
            foreach (string name in call.Query.AllKeys.Where(k => k != null && k != "_format" && k != "fromDate" && k != "offset" && k != "limit"))
            {
                string value = call.Query[name];
                if (value != "0")
                    rows = rows.Where(r => r[name] == null || Same(r[name], value));
            }
            var changed = rows.ToList();
            var page = changed.Skip(offset).Take(limit).ToList();
            var answer = Ok(call, changed.Count);
            answer[collection] = new JArray(page.Select(r => Out(r, call)));
            if (collection == "superadmin_settings")
                answer["updatedStatus"] = page.Count > 0;
            return answer;
        }

        private JObject Find(InfoSpec info, Call call)
        {
            string key = call.Param(info.Param);
            var rows = (key == null && info.Many ? Rows(info.Collection).OfType<JObject>() : Match(info.Collection, info.Field, key)).ToList();
            if (rows.Count == 0)
                return Refuse(call, 404, key == null && !info.Many ? "Missing parameter " + info.Param
                    : "No " + info.Collection + " row" + (key == null ? "" : " with " + info.Field + " " + key));
            var answer = Ok(call, rows.Count);
            answer[info.Property] = info.Many ? new JArray(rows.Select(r => Out(r, call))) : Out(rows[0][info.Property] ?? rows[0], call);
            return answer;
        }

        private JObject Store(SyncSpec spec, Call call)
        {
            var data = call.Json[spec.BodyProperty];
            var items = data is JArray ? data.OfType<JObject>().ToList()
                : data is JObject ? new List<JObject> { (JObject)data } : new List<JObject>();
            if (items.Count == 0)
                return Refuse(call, 400, "No " + spec.BodyProperty + " in the request");
            if (spec.Key != null && items.Any(i => i[spec.Key] == null || i[spec.Key].Type == JTokenType.Null))
                return Refuse(call, 400, "Every item of " + spec.BodyProperty + " needs " + spec.Key);

            var stored = new List<JObject>();
            foreach (var item in items)
            {
                var row = (JObject)item.DeepClone();
                if (spec.CopyFromBody != null)
                    row[spec.CopyFromBody] = call.Json[spec.CopyFromBody];
                var old = spec.Key == null ? null : Match(spec.Collection, spec.Key, row[spec.Key].ToString()).FirstOrDefault();
                if (spec.ServerId != null)
                    row[spec.ServerId] = old != null ? old[spec.ServerId] : NextId(spec.Collection, spec.ServerId);
                Upsert(spec.Collection, old, row, call);
                stored.Add(row);
                foreach (var nested in Nested)
                    foreach (var part in (row[nested[0]] as JArray ?? new JArray()).OfType<JObject>().Where(p => p[nested[1]] != null))
                        Upsert(nested[0], Match(nested[0], nested[1], part[nested[1]].ToString()).FirstOrDefault(),
                            (JObject)part.DeepClone(), call);
            }
            var answer = Ok(call, stored.Count, "Saved " + stored.Count + " " + spec.BodyProperty);
            answer.Merge(spec.Reply(stored));
            return answer;
        }

        private void Upsert(string collection, JObject old, JObject row, Call call)
        {
            Touch(row, call);
            if (old != null)
                old.Replace(row);
            else
                Rows(collection).Add(row);
        }

        private int NextId(string collection, string field)
        {
            return Rows(collection).OfType<JObject>().Select(r => r[field] == null || r[field].Type != JTokenType.Integer ? 0 : (int)r[field])
                .DefaultIfEmpty(0).Max() + 1;
        }

        // ---- endpoints with their own rule ----

        private JObject Licence(Call call)
        {
            var client = Match("client_info", "clientId", call.Param("clientId")).FirstOrDefault();
            var department = Match("department_list", "departmentId", call.Param("departmentId")).FirstOrDefault();
            return new JObject
            {
                ["status"] = false,
                ["code"] = 403,
                ["message"] = new JArray("The licence key '" + (call.Form["licenseKey"] ?? "") + "' is not valid.",
                    "This server does not validate licences."),
                ["isUnauthorized"] = false,
                ["clientName"] = client == null ? null : client["clientName"],
                ["departmentName"] = department == null ? null : department["departmentName"],
            };
        }

        private JObject SetPosKey(Call call)
        {
            string posKey = call.Form["posKey"];
            if (string.IsNullOrWhiteSpace(posKey))
                return Refuse(call, 400, "Missing posKey");
            var row = new JObject { ["posKey"] = posKey, ["createdAt"] = Stamp(call.Now) };
            Upsert("pos_keys", Match("pos_keys", "posKey", posKey).FirstOrDefault(), row, call);
            return Ok(call, 1, "POS key saved");
        }

        /// <summary>Adds quantity (may be negative) to the product's stock and answers the new stock.</summary>
        private JObject UpdateStock(Call call)
        {
            string productId = call.Query["productId"];
            decimal quantity;
            if (!decimal.TryParse(call.Query["quantity"], NumberStyles.Number, CultureInfo.InvariantCulture, out quantity))
                return Refuse(call, 400, "quantity must be a number");
            var stock = Match("product_stock_info", "productId", productId).FirstOrDefault();
            if (stock == null)
                return Refuse(call, 404, "No stock for product " + productId);
            decimal newQuantity = (decimal)stock["stockQuantity"] + quantity;
            var rows = Match("product_stock_info", "productId", productId).Concat(Match("products", "productId", productId))
                .Concat(Match("department_stock_information", "_productId", productId)
                    .Where(r => Same(r["departmentId"], call.Param("departmentId"))));
            foreach (var row in rows.ToList())
            {
                row["stockQuantity"] = newQuantity;
                Touch(row, call);
            }
            var answer = Ok(call, 1, "Stock updated");
            answer["stockQuantity"] = newQuantity;
            return answer;
        }

        private JObject UpdateReceiptCopyCount(Call call)
        {
            string receiptNumber = call.Query["receiptNumber"];
            byte count;
            if (!byte.TryParse(call.Query["receiptCopyCount"], out count))
                return Refuse(call, 400, "receiptCopyCount must be a number from 0 to 255");
            var orders = Match("orders", "receiptNumber", receiptNumber).ToList();
            if (orders.Count == 0)
                return Refuse(call, 404, "No order with receipt number " + receiptNumber);
            foreach (var order in orders)
            {
                order["ReceiptCopyCount"] = count;
                Touch(order, call);
            }
            return Ok(call, orders.Count, "Receipt copy count updated");
        }

        private JObject DepartmentStock(Call call)
        {
            string productId = call.Query["productId"];
            var product = Match("products", "productId", productId).FirstOrDefault();
            if (product == null)
                return Refuse(call, 404, "No product " + productId);
            var rows = Match("department_stock_information", "_productId", productId).ToList();
            var answer = Ok(call, rows.Count);
            answer["department_stock_information"] = new JArray(rows.Select(r => Out(r, call)));
            answer["productId"] = product["productId"];
            answer["productStockControl"] = product["stockControl"];
            return answer;
        }

        /// <summary>Checks the employee in, or out when checked in.</summary>
        private JObject CheckInOut(Call call)
        {
            var sent = (call.Json["checkInOutData"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault();
            string employeeId = call.Query["employeeId"] ?? (sent == null ? null : (string)sent["employeeId"]);
            var user = Match("pos_users", "userId", employeeId).FirstOrDefault();
            if (user == null)
                return Refuse(call, 404, "No POS user " + employeeId);
            var row = Match("check_in_out_info", "userId", employeeId).FirstOrDefault();
            bool checkIn = row == null || !(bool)row["isCheckIn"];
            var updated = new JObject
            {
                ["userId"] = user["userId"],
                ["firstname"] = user["firstName"],
                ["lastname"] = user["lastName"],
                ["username"] = user["userName"],
                ["checkInAt"] = checkIn ? Stamp(call.Now) : row["checkInAt"],
                ["isCheckIn"] = checkIn,
            };
            Upsert("check_in_out_info", row, updated, call);
            return Ok(call, 1, checkIn ? "Checked in" : "Checked out");
        }

        /// <summary>Keeps the day's log file; the answer has the client's MethodResponse names.</summary>
        private JObject SaveErrorLog(Call call)
        {
            var log = (JObject)call.Json.DeepClone();
            byte[] content = null;
            try
            {
                content = Convert.FromBase64String((string)log["posErrorLogData"] ?? "");
            }
            catch (FormatException)
            {
            }
            if (content == null || content.Length == 0 || log["posId"] == null)
                return new JObject { ["Status"] = false, ["Code"] = 400, ["Message"] = "posId and posErrorLogData (base64) are needed" };
            Upsert("error_logs", null, log, call);
            return new JObject
            {
                ["Status"] = true,
                ["Code"] = 200,
                ["Message"] = "Saved " + (string)log["fileName"] + " (" + content.Length + " bytes)",
            };
        }
    }
}
