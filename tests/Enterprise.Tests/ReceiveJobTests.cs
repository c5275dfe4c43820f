/*
 * Runs each receive job of TelreVoClass against the server that SyncEnvironment provides, then
 * checks what landed in the client's SQLite database through BaseDA. Every job is reached through
 * the Jobs table under one Job signature that takes a page size, a token and a server URL, so a
 * theory can run the same check over many jobs. Expected values are read from the server's
 * collections and compared with saved values as ordinally sorted string lists, so neither row
 * order nor numeric type matters. The class shares one SyncEnvironment, and the constructor asks
 * for a new database before every test. Tests that alter server rows build their own
 * SyncEnvironment so that the change never reaches the shared one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TelreVo;
using TelreVo.Common;
using TelreVo.DTO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// xUnit builds the SyncEnvironment fixture once for the class and hands that same instance to
    /// the new instance of this class it creates for each test.
    /// </summary>
    public class ReceiveJobTests : IClassFixture<SyncEnvironment>
    {
        /// <summary>
        /// Header and prefix values, passed unchanged as the H and P arguments of every receive
        /// call below.
        /// </summary>
        private const string H = SyncEnvironment.Header, P = SyncEnvironment.Prefix;

        /// <summary>
        /// One shape for all receive calls: the sync object, a page size, a token and a server URL.
        /// Entries whose call takes no page size ignore limit, and some entries add their own extra
        /// arguments inside the lambda.
        /// </summary>
        private delegate MethodResponse Job(TelreVoClass sync, int limit, string token, string url);

        /// <summary>
        /// The receive jobs, called as the program's start calls them (tile groups and rooms in their remove-old-data form)
        /// </summary>
        private static readonly Dictionary<string, Job> Jobs = new Dictionary<string, Job>
        {
            { "ClientInfo", (s, l, t, u) => s.ReceiveClientInfo(t, u, H, P) },
            { "DepartmentInfo", (s, l, t, u) => s.ReceiveDepartmentInfo(t, u, H, P) },
            { "PosList", (s, l, t, u) => s.ReceivePosList(l, t, u, H, P) },
            { "PaymentTypes", (s, l, t, u) => s.ReceivePaymentTypesList(l, t, u, H, P) },
            { "SupportContacts", (s, l, t, u) => s.ReceiveSupportContactDetailsList(l, t, u, H, P) },
            { "Customers", (s, l, t, u) => s.ReceiveCustomersList(l, t, u, H, P) },
            { "ZipCodes", (s, l, t, u) => s.ReceiveZipCodeList(l, t, u, H, P) },
            { "Permissions", (s, l, t, u) => s.ReceivePermissionsList(l, t, u, H, P) },
            { "UserGroups", (s, l, t, u) => s.ReceiveUserGroupsList(l, t, u, H, P) },
            { "UserGroupPermissions", (s, l, t, u) => s.ReceiveUserGroupPermissionsList(l, t, u, H, P) },
            { "Users", (s, l, t, u) => s.ReceiveUsersList(l, t, u, H, P) },
            { "Categories", (s, l, t, u) => s.ReceiveCategoriesList(l, t, u, H, P) },
            { "VariantGroups", (s, l, t, u) => s.ReceiveVariantGroupsList(l, t, u, H, P) },
            { "VariantGroupValues", (s, l, t, u) => s.ReceiveVariantGroupValuesList(l, t, u, H, P) },
            { "VatRates", (s, l, t, u) => s.ReceiveVatRateList(l, t, u, H, P) },
            { "Brands", (s, l, t, u) => s.ReceiveBrandsList(l, t, u, H, P) },
            { "Suppliers", (s, l, t, u) => s.ReceiveSuppliersList(l, t, u, H, P) },
            { "SupplierContactPersons", (s, l, t, u) => s.ReceiveSupplierContactPersonsList(l, t, u, H, P) },
            { "ProductUnits", (s, l, t, u) => s.ReceiveProductUnitList(l, t, u, H, P) },
            { "Products", (s, l, t, u) => s.ReceiveProductsList(l, t, u, H, P, SyncEnvironment.PosId) },
            { "TileGroups", (s, l, t, u) => s.ReceiveTileGroupList(l, t, u, H, P, false, true) },
            { "Folders", (s, l, t, u) => s.ReceiveFoldersList(l, t, u, H, P) },
            { "Tiles", (s, l, t, u) => s.ReceiveTilesList(l, t, u, H, P) },
            { "TileProducts", (s, l, t, u) => s.ReceiveTileProductsList(l, t, u, H, P) },
            { "Rooms", (s, l, t, u) => s.ReceiveRoomList(l, t, u, H, P, false, true) },
            { "Tables", (s, l, t, u) => s.ReceiveTablesList(l, t, u, H, P) },
            { "AllProductStock", (s, l, t, u) => s.ReceiveAllProductStockList(l, t, u, H, P) },
            { "ParkedOrders", (s, l, t, u) => s.ReceiveParkedOrdersList(SyncEnvironment.PosId, l, t, u, H, P) },
            { "Departments", (s, l, t, u) => s.ReceiveDepartmentsList(l, t, u, H, P) },
            { "Campaigns", (s, l, t, u) => s.ReceiveCampaignDiscountList(l, t, u, H, P) },
            { "SASettings", (s, l, t, u) => s.ReceiveSASettingsList(SyncEnvironment.PosId, t, u, H, P) },
            { "PosModules", (s, l, t, u) => s.ReceivePosModulesList(l, t, u, H, P) },
        };

        /// <summary>
        /// Shared fixture that holds the server, its URL, a valid token and the TelreVoClass
        /// instance most tests use.
        /// </summary>
        private readonly SyncEnvironment env;

        public ReceiveJobTests(SyncEnvironment env)
        {
            this.env = env;
            // xUnit runs this constructor before each test, so each test starts from the database
            // that NewDatabase leaves. AssertNothingSaved and the exact-set comparisons depend on
            // that fresh start.
            SyncEnvironment.NewDatabase();
        }

        /// <summary>
        /// Runs one job on the shared fixture. The default limit of 1 means one row a page, so any
        /// collection with several rows is fetched over several pages.
        /// </summary>
        private MethodResponse Receive(string job, int limit = 1)
        {
            return Jobs[job](env.Sync, limit, env.Token, env.Url);
        }

        /// <summary>
        /// Reads one field from every row of a server collection and sorts the values as strings.
        /// For example, collection "categories" with field "categoryId" gives the server's category
        /// ids, ready to compare with the saved ones.
        /// </summary>
        private List<string> Expected(string collection, string field)
        {
            return Sorted(env.Server.Collection(collection).Select(r => r[field].ToString()));
        }

        /// <summary>
        /// Turns any values into strings and sorts them ordinally, so a server value and a saved
        /// value match when their text matches, whatever their types. Ordinal order puts "10"
        /// before "2", which is harmless because both sides of every comparison pass through here.
        /// </summary>
        private static List<string> Sorted<T>(IEnumerable<T> values)
        {
            return values.Select(v => v.ToString()).OrderBy(v => v, StringComparer.Ordinal).ToList();
        }

        /// <summary>"parent:child" for every id of a comma list field of the stand-in's rows</summary>
        private List<string> ExpectedPairs(string collection, string field, string listField)
        {
            // A null list counts as empty, and empty entries are dropped. A row with brandId 4 and
            // supplierIds "1,,3" therefore gives "4:1" and "4:3", and a row with no list adds
            // nothing.
            return Sorted(env.Server.Collection(collection).SelectMany(r => ((string)r[listField] ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => r[field] + ":" + id)));
        }

        /// <summary>
        /// Builds "productId:quantity", writing the quantity invariantly with at most three
        /// decimals and no trailing zeros. For product 7, both 5.000m and 5m give "7:5" and 2.50m
        /// gives "7:2.5", so a decimal's scale never affects the comparison.
        /// </summary>
        private static string Stock(object productId, decimal quantity)
        {
            return productId + ":" + quantity.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs raw SQL whose first column maps to int and returns those values as sorted strings.
        /// Tests use it for tables they check by name rather than through the entity sets.
        /// </summary>
        private static List<string> Column(string sql)
        {
            using (var db = new BaseDA())
                return Sorted(db.PTDB.Database.SqlQuery<int>(sql).ToList());
        }

        /// <summary>
        /// Single throws unless exactly one SyncDetails row carries this table name, so a caller
        /// also requires that row to exist. A null result means the job never recorded a sync date
        /// for that table.
        /// </summary>
        private static DateTime? LastSyncDate(string tableName)
        {
            using (var db = new BaseDA())
                return db.PTDB.SyncDetails.Single(s => s.TableName == tableName).LastSyncDate;
        }

        /// <summary>Rows in every table of the client database but the seeded ones</summary>
        internal static long SavedRows()
        {
            // Reads every table name from sqlite_master, leaving out SQLite's own tables and the
            // SyncDetails and APIDetails tables, then adds up a COUNT(*) of each. The name is
            // wrapped in brackets when it goes into the count query.
            using (var db = new BaseDA())
            {
                var tables = db.PTDB.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT IN ('SyncDetails', 'APIDetails')").ToList();
                return tables.Sum(t => db.PTDB.Database.SqlQuery<long>("SELECT COUNT(*) FROM [" + t + "]").Single());
            }
        }

        /// <summary>
        /// Passes only when no counted table holds a row and no SyncDetails entry has a
        /// LastSyncDate, meaning the job neither saved data nor recorded a sync.
        /// </summary>
        private static void AssertNothingSaved()
        {
            Assert.Equal(0, SavedRows());
            using (var db = new BaseDA())
                Assert.DoesNotContain(db.PTDB.SyncDetails.ToList(), s => s.LastSyncDate != null);
        }

        // ---- one test a job ----

        [Fact]
        public void ClientInfoIsSaved()
        {
            // The server holds a single client_info row, and the client must end up with a single
            // ClientDetails row whose id, converted to byte, and name match it.
            Assert.True(Receive("ClientInfo").Status);
            var client = env.Server.Collection("client_info").Single();
            using (var db = new BaseDA())
            {
                var saved = db.PTDB.ClientDetails.Single();
                Assert.Equal((byte)client["clientId"], saved.ClientId);
                Assert.Equal((string)client["clientName"], saved.ClientName);
            }
        }

        [Fact]
        public void DepartmentInfoIsSavedAsTheCurrentDepartment()
        {
            Assert.True(Receive("DepartmentInfo").Status);
            // The expected department id comes from the single apiUsers row, not from a department
            // list. The saved DepartmentDetails row must be the only one and must be flagged as
            // the current department.
            int departmentId = (int)env.Server.Collection("apiUsers").Single()["departmentId"];
            using (var db = new BaseDA())
            {
                var saved = db.PTDB.DepartmentDetails.Single();
                Assert.Equal(departmentId, saved.DepartmentId);
                Assert.True(saved.IsCurrentDepartment);
            }
        }

        [Fact]
        public void PosListIsSaved()
        {
            // Pattern used by most one-table tests below: the job must report success, and the
            // saved ids must be exactly the server's ids, with none missing, none duplicated and
            // none extra.
            Assert.True(Receive("PosList").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("pos_details", "posId"), Sorted(db.PTDB.PosDetails.Select(p => p.PosId)));
        }

        [Fact]
        public void PaymentTypesAreSaved()
        {
            Assert.True(Receive("PaymentTypes").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("payment_types", "paymentMethodId"), Sorted(db.PTDB.PaymentTypes.Select(p => p.PaymentTypeId)));
        }

        [Fact]
        public void SupportContactsAreSaved()
        {
            Assert.True(Receive("SupportContacts").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("support_contact_details", "id"), Sorted(db.PTDB.SupportContactDetails.Select(s => s.SupportContactDetailsId)));
        }

        [Fact]
        public void CustomersAreSavedByUuid()
        {
            // Customers are matched by their uuid rather than by a numeric id.
            Assert.True(Receive("Customers").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("customers", "customerUuid"), Sorted(db.PTDB.Customers.Select(c => c.CustomerUuid)));
        }

        [Fact]
        public void ZipCodesAreSaved()
        {
            Assert.True(Receive("ZipCodes").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("zipcodes", "zipCode"), Sorted(db.PTDB.ZipCode.Select(z => z.ZipCode1)));
        }

        [Fact]
        public void PermissionsAreSaved()
        {
            Assert.True(Receive("Permissions").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("pos_permissions", "permissionId"), Sorted(db.PTDB.Permissions.Select(p => p.PermissionId)));
        }

        [Fact]
        public void UserGroupsAreSaved()
        {
            Assert.True(Receive("UserGroups").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("pos_user_groups", "posUgId"), Sorted(db.PTDB.UserGroups.Select(g => g.UserGroupId)));
        }

        [Fact]
        public void UserGroupPermissionsAreSaved()
        {
            // one a page: the first page replaces the old permissions, the later ones add to them
            Assert.True(Receive("UserGroupPermissions").Status);
            // Each link becomes "posug_id:permission_id", so group 2 holding permission 14 gives
            // "2:14". On the saved side, ToList loads the rows first and the pairs are built in
            // memory.
            var expected = Sorted(env.Server.Collection("pos_user_group_permission").Select(r => r["posug_id"] + ":" + r["permission_id"]));
            using (var db = new BaseDA())
                Assert.Equal(expected, Sorted(db.PTDB.UserGroupPermissions.ToList().Select(p => p.UserGroupId + ":" + p.PermissionId)));
        }

        [Fact]
        public void UsersAreSavedWithTheirPasswordEncrypted()
        {
            // Passing an argument of 1 means the users arrive one a page, so the saved set checks
            // that every page was kept.
            Assert.True(Receive("Users").Status);
            var users = env.Server.Collection("pos_users");
            using (var db = new BaseDA())
            {
                var saved = db.PTDB.Users.ToList();
                Assert.Equal(Expected("pos_users", "userId"), Sorted(saved.Select(u => u.UserId)));
                foreach (var user in saved)
                {
                    // Each saved user is matched to the server row with the same userId. Single
                    // fails if that id is absent or appears twice on the server.
                    string password = (string)users.Single(u => (int)u["userId"] == user.UserId)["password"];
                    // The stored password must differ from the server's plain value, yet
                    // SecurityHandler.Decrypt must give that value back.
                    Assert.NotEqual(password, user.Password);
                    Assert.Equal(password, SecurityHandler.Decrypt(user.Password));
                }
            }
        }

        [Fact]
        public void CategoriesAreSaved()
        {
            Assert.True(Receive("Categories").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("categories", "categoryId"), Sorted(db.PTDB.Categories.Select(c => c.CategoryId)));
        }

        [Fact]
        public void VariantGroupsAreSaved()
        {
            Assert.True(Receive("VariantGroups").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("variant_groups", "variantGroupId"), Sorted(db.PTDB.VariantGroups.Select(g => g.VariantGroupId)));
        }

        [Fact]
        public void VariantGroupValuesAreSaved()
        {
            Assert.True(Receive("VariantGroupValues").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("variant_group_values", "variantValueId"), Sorted(db.PTDB.VariantGroupValues.Select(v => v.VariantValueId)));
        }

        [Fact]
        public void VatRatesAreSaved()
        {
            Assert.True(Receive("VatRates").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("vat_rates", "vatRateId"), Sorted(db.PTDB.VatRate.Select(v => v.VatRateId)));
        }

        [Fact]
        public void BrandsAreSavedWithTheirSuppliers()
        {
            Assert.True(Receive("Brands").Status);
            using (var db = new BaseDA())
            {
                Assert.Equal(Expected("brands", "brandId"), Sorted(db.PTDB.Brands.Select(b => b.BrandId)));
                // Brand-supplier links must match the pairs built from each server brand's comma
                // list supplierIds, so a brand with no list adds no link.
                Assert.Equal(ExpectedPairs("brands", "brandId", "supplierIds"), Sorted(db.PTDB.BrandSuppliers.ToList().Select(b => b.BrandId + ":" + b.SupplierId)));
            }
        }

        [Fact]
        public void SuppliersAreSaved()
        {
            Assert.True(Receive("Suppliers").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("suppliers", "supplierId"), Sorted(db.PTDB.Suppliers.Select(s => s.SupplierId)));
        }

        [Fact]
        public void SupplierContactPersonsAreSaved()
        {
            Assert.True(Receive("SupplierContactPersons").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("supplier_contact_persons", "id"), Sorted(db.PTDB.SupplierContactPersons.Select(c => c.Id)));
        }

        [Fact]
        public void ProductUnitsAreSaved()
        {
            Assert.True(Receive("ProductUnits").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("product_units", "productUnitId"), Sorted(db.PTDB.ProductUnit.Select(u => u.ProductUnitId)));
        }

        [Fact]
        public void ProductsAreSavedWithTheirParts()
        {
            // two products a page: the kitchen printers of a page's first product must stay with it
            Assert.True(Receive("Products", 2).Status);
            var products = env.Server.Collection("products");
            // Flattens a nested array field over all products and takes one id from each entry.
            // For example, every product's product_variants rows yield their productVariantId
            // values.
            Func<string, string, List<string>> parts = (list, id) => Sorted(products.SelectMany(p => p[list]).Select(r => r[id]));
            using (var db = new BaseDA())
            {
                Assert.Equal(Expected("products", "productId"), Sorted(db.PTDB.Products.Select(p => p.ProductId)));
                Assert.Equal(parts("product_variants", "productVariantId"), Sorted(db.PTDB.ProductVariants.Select(v => v.ProductVariantId)));
                Assert.Equal(parts("combo_product_details", "comboProductId"), Sorted(db.PTDB.ComboProducts.Select(c => c.ComboProductId)));
                Assert.Equal(parts("connected_product_details", "id"), Sorted(db.PTDB.ConnectedProductsDetails.Select(c => c.Id)));
                // Only products with stockControl true should get a ProductStock row, and its
                // InStock must equal the server's stockQuantity once both are formatted by Stock.
                Assert.Equal(Sorted(products.Where(p => (bool)p["stockControl"]).Select(p => Stock(p["productId"], (decimal)p["stockQuantity"]))),
                    Sorted(db.PTDB.ProductStock.ToList().Select(s => Stock(s.ProductId, s.InStock))));
                Assert.Equal(ExpectedPairs("products", "productId", "supplierIds"), Sorted(db.PTDB.ProductSuppliers.ToList().Select(s => s.ProductId + ":" + s.SupplierId)));
                Assert.Equal(ExpectedPairs("products", "productId", "kitchenPrinterIds"), Sorted(db.PTDB.ProductKitchenPrinters.ToList().Select(k => k.ProductId + ":" + k.KitchenPrinterId)));
                // Expects one journal event for this POS per server product.
                Assert.Equal(products.Count, db.PTDB.JournalEvents.Count(j => j.PosId == SyncEnvironment.PosId));
            }
        }

        [Fact]
        public void TileGroupsReplaceTheOldTileScreens()
        {
            // An old group with id 99 is written before the job. The exact comparison below then
            // shows that the job removed it.
            using (var db = new BaseDA())
                db.PTDB.Database.ExecuteSqlCommand("INSERT INTO [Groups] ([GroupId], [GroupName], [GroupX], [GroupY], [IsDefaultSelected]) VALUES (99, 'Old', 0, 0, 0)");

            // three a page, so that each list ends with a short page, where the copy runs
            Assert.True(Receive("TileGroups", 3).Status);

            // One TileGroups call in this form fills Groups, Folders, Tiles and TileProducts, and
            // each table must hold exactly its server list.
            Assert.Equal(Expected("tile_group", "tileGroupId"), Column("SELECT [GroupId] FROM [Groups]"));
            Assert.Equal(Expected("tile_folder", "tileFolderId"), Column("SELECT [FolderId] FROM [Folders]"));
            Assert.Equal(Expected("tiles", "tileId"), Column("SELECT [TileId] FROM [Tiles]"));
            Assert.Equal(Expected("tile_products", "tileProductId"), Column("SELECT [TileProductsId] FROM [TileProducts]"));
        }

        [Fact]
        public void TileGroupsOfSeveralPagesAreAllKept()
        {
            // a stand-in of its own with a third group: a full page of two, then a short page
            using (var own = new SyncEnvironment())
            {
                // own.Rows returns the list this server answers from, so a row added to it is
                // served by the job that follows.
                var groups = own.Rows("tile_group");
                // The clone of the second group keeps its other fields and takes id 3. With two a
                // page, the job then reads a full page followed by a page of one.
                var group = groups[1].DeepClone();
                group["tileGroupId"] = 3;
                groups.Add(group);

                Assert.True(Jobs["TileGroups"](own.Sync, 2, own.Token, own.Url).Status);

                // All three ids must remain, so saving the second page must not drop the groups of
                // the first page.
                Assert.Equal(Sorted(groups.Select(g => g["tileGroupId"])), Column("SELECT [GroupId] FROM [Groups]"));
            }
        }

        [Fact]
        public void FoldersAreSavedInTheirTempTable()
        {
            // In its default form the folders job writes to TempFolders, and only that table is
            // checked here.
            Assert.True(Receive("Folders").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("tile_folder", "tileFolderId"), Sorted(db.PTDB.TempFolders.Select(f => f.FolderId)));
        }

        [Fact]
        public void TilesAreSavedInTheirTempTable()
        {
            Assert.True(Receive("Tiles").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("tiles", "tileId"), Sorted(db.PTDB.TempTiles.Select(t => t.TileId)));
        }

        [Fact]
        public void TileProductsAreSavedAndCopied()
        {
            // With three a page, the tile products must land in TempTileProducts and also be
            // copied into TileProducts, each with exactly the server's ids.
            Assert.True(Receive("TileProducts", 3).Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("tile_products", "tileProductId"), Sorted(db.PTDB.TempTileProducts.Select(t => t.TileProductsId)));
            Assert.Equal(Expected("tile_products", "tileProductId"), Column("SELECT [TileProductsId] FROM [TileProducts]"));
        }

        [Fact]
        public void RoomsReplaceTheOldFloorPlan()
        {
            // An old room with id 99 is written first, and the exact comparison below shows that
            // the job removed it.
            using (var db = new BaseDA())
                db.PTDB.Database.ExecuteSqlCommand("INSERT INTO [Rooms] ([RoomId], [RoomName], [SortOrder], [IsActive], [IsDeleted]) VALUES (99, 'Old', 0, 1, 0)");

            // three a page, as for the tile groups
            Assert.True(Receive("Rooms", 3).Status);

            // The rooms call must also fill Tables, so both floor plan tables must match their
            // server lists.
            Assert.Equal(Expected("room_list", "roomId"), Column("SELECT [RoomId] FROM [Rooms]"));
            Assert.Equal(Expected("table_list", "tableId"), Column("SELECT [TableId] FROM [Tables]"));
        }

        [Fact]
        public void TablesAreSavedInTheirTempTable()
        {
            Assert.True(Receive("Tables").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("table_list", "tableId"), Sorted(db.PTDB.TempTables.Select(t => t.TableId)));
        }

        [Fact]
        public void AllProductStockIsSaved()
        {
            // Stock is saved against products, so a bare Products row carrying only the id is
            // added for each stock row before the job runs.
            var stock = env.Server.Collection("product_stock_info");
            using (var db = new BaseDA())
            {
                foreach (var row in stock)
                    db.PTDB.Products.Add(new PTEntityModel.Products { ProductId = (int)row["productId"] });
                db.PTDB.SaveChanges();
            }

            Assert.True(Receive("AllProductStock").Status);

            using (var db = new BaseDA())
                Assert.Equal(Sorted(stock.Select(s => Stock(s["productId"], (decimal)s["stockQuantity"]))), Sorted(db.PTDB.ProductStock.ToList().Select(s => Stock(s.ProductId, s.InStock))));
        }

        [Theory]
        [InlineData(SyncEnvironment.PosId)]
        [InlineData(SyncEnvironment.PosId + 1)]
        public void ParkedOrdersOfTheGivenPosAreSaved(int posId)
        {
            // Only parked orders of the requested POS are expected. The PosId + 1 case may have
            // none.
            var expected = Sorted(env.Server.Collection("parked_order_info").Where(r => (int)r["posId"] == posId).Select(r => r["rowNumberUuid"]));

            // Called directly rather than through Jobs so that the POS id can vary between cases.
            var response = env.Sync.ReceiveParkedOrdersList(posId, 1, env.Token, env.Url, H, P);

            // Status is true exactly when the POS has rows, and IsEmptyDataFound is true exactly
            // when it has none. In both cases the saved set must equal the expected one, including
            // when it is empty.
            Assert.Equal(expected.Count > 0, response.Status);
            Assert.Equal(expected.Count == 0, response.IsEmptyDataFound);
            using (var db = new BaseDA())
                Assert.Equal(expected, Sorted(db.PTDB.ServerParkedOrders.Select(o => o.RowNumberUuid)));
        }

        [Fact]
        public void ParkedOrderIsSavedWithItsCustomer()
        {
            // a stand-in of its own: the customer below stays out of the shared one
            using (var own = new SyncEnvironment())
            {
                var line = own.Rows("parked_order_info")[0];
                // The first parked line is given the first server customer under customer_info, so
                // the job receives the customer nested inside the order.
                line["customer_info"] = own.Server.Collection("customers")[0];

                Assert.True(Jobs["ParkedOrders"](own.Sync, 1, own.Token, own.Url).Status);

                using (var db = new BaseDA())
                {
                    // The saved order is found by comparing its uuid as text with the line's
                    // rowNumberUuid.
                    var saved = db.PTDB.ServerParkedOrders.ToList().Single(o => o.RowNumberUuid.ToString() == (string)line["rowNumberUuid"]);
                    // SingleOrDefault together with the ?. below turn an absent customer into a
                    // failed equality rather than an exception.
                    var customer = db.PTDB.Customers.SingleOrDefault(c => c.CustomerId == saved.CustomerId);
                    Assert.Equal((string)line["customer_info"]["customerUuid"], customer?.CustomerUuid.ToString());
                }
            }
        }

        [Fact]
        public void DepartmentsAreSaved()
        {
            Assert.True(Receive("Departments").Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("department_list", "departmentId"), Sorted(db.PTDB.DepartmentDetails.Select(d => d.DepartmentId)));
        }

        [Fact]
        public void CampaignsAreSavedWithTheirDetails()
        {
            Assert.True(Receive("Campaigns").Status);
            // Each campaign's nested campaign_product_details rows give "campaignId:productId"
            // pairs, which must equal the saved detail pairs.
            var expected = Sorted(env.Server.Collection("campaigns").SelectMany(c => c["campaign_product_details"].Select(d => c["campaignId"] + ":" + d["productId"])));
            using (var db = new BaseDA())
            {
                Assert.Equal(Expected("campaigns", "campaignId"), Sorted(db.PTDB.CampaignDiscount.Select(c => c.CampaignDiscountId)));
                Assert.Equal(expected, Sorted(db.PTDB.CampaignDiscountDetails.ToList().Select(d => d.CampaignDiscountId + ":" + d.ProductId)));
            }
        }

        [Fact]
        public void SuperAdminSettingsAreSaved()
        {
            Assert.True(Receive("SASettings").Status);
            // Settings are compared by code and active flag, with the flag written as bool text on
            // both sides.
            using (var db = new BaseDA())
                Assert.Equal(Sorted(env.Server.Collection("superadmin_settings").Select(s => s["code"] + ":" + (bool)s["isActive"])), Sorted(db.PTDB.SASettings.ToList().Select(s => s.Code + ":" + s.IsActive)));
        }

        [Fact]
        public void PosModulesAreSaved()
        {
            // one a page: the old modules are removed before the first page only
            var response = Receive("PosModules");

            // Modules are compared by moduleKey. With one a page, the saved set shows that later
            // pages were added rather than replacing earlier ones.
            Assert.True(response.Status);
            using (var db = new BaseDA())
                Assert.Equal(Expected("pos_modules", "moduleKey"), Sorted(db.PTDB.PosModules.Select(m => m.ModuleKey)));
        }

        // ---- the rules the jobs rest on ----

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(5)]
        public void PagingSavesEveryRowAndMovesTheSyncDate(int limit)
        {
            // three categories: a full page then a short one, a full page then an empty one, one short page
            Assert.True(Receive("Categories", limit).Status);

            using (var db = new BaseDA())
                Assert.Equal(Expected("categories", "categoryId"), Sorted(db.PTDB.Categories.Select(c => c.CategoryId)));
            // "Category" is the SyncDetails name this job uses, and its sync date must be set once
            // the last page is in.
            Assert.NotNull(LastSyncDate("Category"));
        }

        /// <summary>
        /// The second value is the SyncDetails table name each job records under, which is not
        /// always the job key. For example, Customers records under "ReceiveCustomers" and
        /// Categories under "Category".
        /// </summary>
        [Theory]
        [InlineData("PosList", "PosDetails")]
        [InlineData("PaymentTypes", "PaymentTypes")]
        [InlineData("SupportContacts", "SupportContactDetails")]
        [InlineData("Customers", "ReceiveCustomers")]
        [InlineData("Permissions", "Permissions")]
        [InlineData("UserGroups", "UserGroups")]
        [InlineData("UserGroupPermissions", "UserGroupPermissions")]
        [InlineData("Users", "Users")]
        [InlineData("Categories", "Category")]
        [InlineData("VariantGroups", "VariantGroups")]
        [InlineData("VariantGroupValues", "VariantGroupValues")]
        [InlineData("VatRates", "VatRate")]
        [InlineData("Brands", "Brands")]
        [InlineData("Suppliers", "Suppliers")]
        [InlineData("ProductUnits", "ProductUnit")]
        [InlineData("Products", "Products")]
        [InlineData("TileGroups", "TileGroup")]
        [InlineData("Folders", "Folders")]
        [InlineData("Tiles", "Tiles")]
        [InlineData("TileProducts", "TileProducts")]
        [InlineData("Rooms", "Rooms")]
        [InlineData("Tables", "Tables")]
        [InlineData("AllProductStock", "AllProductStock")]
        [InlineData("ParkedOrders", "ParkedOrder")]
        [InlineData("Departments", "DepartmentDetails")]
        [InlineData("Campaigns", "CampaignDiscount")]
        [InlineData("SASettings", "SASettings")]
        [InlineData("PosModules", "PosModules")]
        public void SyncDateIsTheServersClockAndTheNextSyncAsksFromIt(string job, string tableName)
        {
            var before = DateTime.Now;
            // Drops the sub-second part, so 10:15:30.750 becomes 10:15:30.000. A sync date stored
            // to the whole second and taken within the same second still falls inside the range.
            before = before.AddTicks(-(before.Ticks % TimeSpan.TicksPerSecond));

            Assert.True(Receive(job).Status);
            var syncDate = LastSyncDate(tableName);
            Assert.NotNull(syncDate);
            // The recorded date must lie between the start of the test's second and the moment the
            // job returned.
            Assert.InRange(syncDate.Value, before, DateTime.Now);

            // The second run asks only for rows changed after the saved date. No server row
            // changed, so it reports empty data and no success.
            var second = Receive(job);
            Assert.True(second.IsEmptyDataFound);
            Assert.False(second.Status);
        }

        [Fact]
        public void NextSyncFetchesOnlyTheRowChangedOnTheServer()
        {
            // a stand-in of its own: the change below stays out of the shared one
            using (var own = new SyncEnvironment())
            {
                // Products are seeded first, as in AllProductStockIsSaved, because stock rows are
                // saved against them.
                var stock = own.Server.Collection("product_stock_info");
                int changedId = (int)stock[0]["productId"];
                using (var db = new BaseDA())
                {
                    foreach (var row in stock)
                        db.PTDB.Products.Add(new PTEntityModel.Products { ProductId = (int)row["productId"] });
                    db.PTDB.SaveChanges();
                }
                // The first full sync saves every stock row and records a sync date.
                Assert.True(Jobs["AllProductStock"](own.Sync, 1, own.Token, own.Url).Status);
                using (var db = new BaseDA())
                {
                    // Every saved quantity is set to -1, so a row the second sync rewrites shows
                    // the server's value while an untouched row keeps -1.
                    foreach (var row in db.PTDB.ProductStock)
                        row.InStock = -1;
                    db.PTDB.SaveChanges();
                }

                // Changes one product's stock on the server through the sync object. The expected
                // quantity is read back from the server below rather than taken from these
                // arguments.
                own.Sync.SendProductStockUpdate(changedId, 5, 1, own.Token, own.Url, H, P);
                // The second sync should fetch only the row changed since the first sync's date.
                Assert.True(Jobs["AllProductStock"](own.Sync, 1, own.Token, own.Url).Status);

                // Expected outcome: the changed product carries the server's current quantity, and
                // every other product keeps -1.
                decimal changed = (decimal)own.Server.Collection("product_stock_info").Single(s => (int)s["productId"] == changedId)["stockQuantity"];
                using (var db = new BaseDA())
                    Assert.Equal(Sorted(stock.Select(s => Stock(s["productId"], (int)s["productId"] == changedId ? changed : -1))),
                        Sorted(db.PTDB.ProductStock.ToList().Select(s => Stock(s.ProductId, s.InStock))));
            }
        }

        /// <summary>
        /// The tile and room lists as the program's start calls them: the Temp tables emptied first, copied at the end
        /// </summary>
        private static readonly Dictionary<string, Job> RemovingOldDataJobs = new Dictionary<string, Job>
        {
            { "TileGroups", (s, l, t, u) => s.ReceiveTileGroupList(l, t, u, H, P, false, true) },
            { "Folders", (s, l, t, u) => s.ReceiveFoldersList(l, t, u, H, P, false, true) },
            { "Tiles", (s, l, t, u) => s.ReceiveTilesList(l, t, u, H, P, false, true) },
            { "TileProducts", (s, l, t, u) => s.ReceiveTileProductsList(l, t, u, H, P, false, true) },
            { "Rooms", (s, l, t, u) => s.ReceiveRoomList(l, t, u, H, P, false, true) },
            { "Tables", (s, l, t, u) => s.ReceiveTablesList(l, t, u, H, P, false, true) },
        };

        /// <summary>
        /// Each case gives a job, the server list whose size becomes the page size, the server list
        /// expected in the final table, its id field, and SQL that reads that table.
        /// </summary>
        [Theory]
        [InlineData("TileGroups", "tile_group", "tile_products", "tileProductId", "SELECT [TileProductsId] FROM [TileProducts]")]
        [InlineData("Folders", "tile_folder", "tile_products", "tileProductId", "SELECT [TileProductsId] FROM [TileProducts]")]
        [InlineData("Tiles", "tiles", "tile_products", "tileProductId", "SELECT [TileProductsId] FROM [TileProducts]")]
        [InlineData("TileProducts", "tile_products", "tile_products", "tileProductId", "SELECT [TileProductsId] FROM [TileProducts]")]
        [InlineData("Rooms", "room_list", "table_list", "tableId", "SELECT [TableId] FROM [Tables]")]
        [InlineData("Tables", "table_list", "table_list", "tableId", "SELECT [TableId] FROM [Tables]")]
        public void ListEndingOnAFullPageIsStillCopied(string job, string list, string copied, string field, string sql)
        {
            // a limit of the list's own row count: a full page, then an empty one
            Assert.True(RemovingOldDataJobs[job](env.Sync, env.Server.Collection(list).Count, env.Token, env.Url).Status);

            // The final table must hold exactly the server's list, so the copy has to run even
            // when the job's last page comes back empty.
            Assert.Equal(Expected(copied, field), Column(sql));
        }

        [Fact]
        public void TileGroupsFailWhenTheirTilesFail()
        {
            // a stand-in of its own: one tile's image link is broken, so the tiles are not all saved
            using (var own = new SyncEnvironment())
            {
                // The first tile gets a fresh random image name and a URL under own.Url that the
                // test places no file behind.
                var tile = own.Rows("tiles")[0];
                tile["tileImage"] = Guid.NewGuid() + ".png";
                tile["tileImageUrl"] = own.Url + "missing/" + tile["tileImage"];

                // With ten a page, the TileGroups job must then report failure, so its status
                // carries the result of the tile step it runs.
                Assert.False(Jobs["TileGroups"](own.Sync, 10, own.Token, own.Url).Status);
            }
        }

        [Theory]
        [InlineData("Tiles", "tiles", "tileId", "tileGroupId", "SELECT [GroupId] FROM [TempTiles] WHERE [TileId] = ")]
        [InlineData("VariantGroupValues", "variant_group_values", "variantValueId", "variantGroupId", "SELECT [VariantGroupId] FROM [VariantGroupValues] WHERE [VariantValueId] = ")]
        public void RowMovedToAnotherGroupOnTheServerMovesHereToo(string job, string collection, string idField, string groupField, string sql)
        {
            using (var own = new SyncEnvironment())
            {
                // The first sync saves the rows with ten a page.
                Assert.True(Jobs[job](own.Sync, 10, own.Token, own.Url).Status);
                var rows = own.Rows(collection);
                var row = rows[0];
                // The collection needs a second, different group value here; otherwise First
                // throws.
                var otherGroup = rows.First(r => (int)r[groupField] != (int)row[groupField])[groupField];
                row[groupField] = otherGroup;
                // Setting _updatedAt to SyncEnvironment.Now makes the row count as changed since
                // the first sync, so the second sync fetches it.
                row["_updatedAt"] = SyncEnvironment.Now;

                Assert.True(Jobs[job](own.Sync, 10, own.Token, own.Url).Status);

                // Exactly one saved row with this id must remain, now in the new group.
                Assert.Equal(new List<string> { otherGroup.ToString() }, Column(sql + row[idField]));
            }
        }

        [Fact]
        public void UserGroupPermissionsStayWhenTheNewSetCannotBeSaved()
        {
            // a stand-in of its own that sends one permission twice; the start asks for the whole set
            using (var own = new SyncEnvironment())
            {
                // The expected set is taken before the duplicate is added below.
                var permissions = own.Rows("pos_user_group_permission");
                var expected = Sorted(permissions.Select(r => r["posug_id"] + ":" + r["permission_id"]));
                // With true as the last argument, the call asks for the whole permission set.
                Assert.True(own.Sync.ReceiveUserGroupPermissionsList(10, own.Token, own.Url, H, P, true).Status);
                // A copy of the first permission is inserted at index 1, so the new set holds one
                // link twice.
                permissions.Insert(1, permissions[0].DeepClone());

                // The duplicate makes the second call fail.
                Assert.False(own.Sync.ReceiveUserGroupPermissionsList(10, own.Token, own.Url, H, P, true).Status);

                // The saved links must still equal the first set, so a failed replacement leaves
                // the old permissions in place.
                using (var db = new BaseDA())
                    Assert.Equal(expected, Sorted(db.PTDB.UserGroupPermissions.ToList().Select(p => p.UserGroupId + ":" + p.PermissionId)));
            }
        }

        [Fact]
        public void ParkedOrdersTheDatabaseRefusesAreFetchedAgain()
        {
            // The trigger aborts every insert into ServerParkedOrders, so saving fails inside the
            // database itself.
            using (var db = new BaseDA())
                db.PTDB.Database.ExecuteSqlCommand("CREATE TRIGGER [RefuseParkedOrders] BEFORE INSERT ON [ServerParkedOrders] BEGIN SELECT RAISE(ABORT, 'disk full'); END");

            Assert.False(Receive("ParkedOrders", 10).Status);

            // No sync date is recorded for ParkedOrder, so the next sync asks for the same orders
            // again.
            Assert.Null(LastSyncDate("ParkedOrder"));
        }

        [Fact]
        public void ProductThatCannotBeSavedLeavesTheRestOfThePageSaved()
        {
            // a stand-in of its own with a new product first that takes the combo lines of another one
            using (var own = new SyncEnvironment())
            {
                var products = own.Rows("products");
                // Single requires exactly one server product with combo lines.
                var taken = products.Single(p => p["combo_product_details"].Any());
                var copy = taken.DeepClone();
                // The copy keeps taken's combo lines, ids included, but gets product id 99.
                // Inserted first, it is saved before taken on the same page of ten.
                copy["productId"] = 99;
                products.Insert(0, copy);

                // The job as a whole reports failure.
                Assert.False(Jobs["Products"](own.Sync, 10, own.Token, own.Url).Status);

                using (var db = new BaseDA())
                {
                    // Every product except taken must be saved, the copy with id 99 included.
                    Assert.Equal(Sorted(products.Select(p => (int)p["productId"]).Where(id => id != (int)taken["productId"])), Sorted(db.PTDB.Products.Select(p => p.ProductId)));
                    Assert.Equal(ExpectedPairs("products", "productId", "kitchenPrinterIds"), Sorted(db.PTDB.ProductKitchenPrinters.ToList().Select(k => k.ProductId + ":" + k.KitchenPrinterId)));
                }
            }
        }

        public static IEnumerable<object[]> AllJobs()
        {
            // Yields one theory case for each key of Jobs.
            return Jobs.Keys.Select(job => new object[] { job });
        }

        [Theory]
        [MemberData(nameof(AllJobs))]
        public void UnauthorizedJobSavesNothing(string job)
        {
            // A token the server does not accept.
            var response = Jobs[job](env.Sync, 1, "not-a-token", env.Url);

            // The response must be flagged unauthorized and unsuccessful, and nothing may be saved
            // or dated.
            Assert.True(response.IsUnauthorized);
            Assert.False(response.Status);
            AssertNothingSaved();
        }

        public static IEnumerable<object[]> PagedJobs()
        {
            // Leaves out the three entries whose calls take no page size, since a limit of 0 never
            // reaches them.
            return Jobs.Keys.Except(new[] { "ClientInfo", "DepartmentInfo", "SASettings" }).Select(job => new object[] { job });
        }

        [Theory]
        [MemberData(nameof(PagedJobs))]
        public void RefusedPageEndsTheJobWithoutSaving(string job)
        {
            // the stand-in refuses a page of no rows (status false, code 400)
            var response = Receive(job, 0);

            // Besides failing without empty data, the response must carry the server's 400 code
            // and a non-empty message, and nothing may be saved.
            Assert.False(response.Status);
            Assert.False(response.IsEmptyDataFound);
            Assert.Equal(400, response.Code);
            Assert.NotEmpty(response.Message);
            AssertNothingSaved();
        }

        [Theory]
        [InlineData("ClientInfo")]
        [InlineData("DepartmentInfo")]
        [InlineData("SASettings")]
        [InlineData("Customers")]
        public void NoAnswerEndsTheJobWithoutSaving(string job)
        {
            // Port 0 lets the operating system pick a free port. Once Stop runs nothing listens
            // there, so the built URL gets no answer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string deadUrl = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();

            // Uses a valid token but the dead URL.
            var response = Jobs[job](env.Sync, 1, env.Token, deadUrl);

            // The failure must be flagged neither as unauthorized nor as empty data.
            Assert.False(response.Status);
            Assert.False(response.IsUnauthorized);
            Assert.False(response.IsEmptyDataFound);
            AssertNothingSaved();
        }
    }
}
