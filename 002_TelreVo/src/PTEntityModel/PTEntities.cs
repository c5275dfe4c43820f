/*
 * Sets up the Entity Framework context for the PTEntities database and changes how saving works.
 * OnModelCreating builds the model by hand: no table pluralizing, no automatic identity keys,
 * datetime columns, precision chosen by property name, and the Products child relationships.
 * SaveChanges first turns the unmapped stock lists on tracked products into ProductStock rows.
 * When automatic change detection is off, it then detects changes itself before saving and
 * detaches the non-proxy entities that come through unchanged. The _savedStock set persists across
 * calls, so a stock object is handled only once for the life of the context.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;

namespace PTEntityModel
{
    public partial class PTEntities : DbContext
    {
        /// <summary>
        /// Compared by reference, since ProductStock does not override Equals or GetHashCode, and
        /// it keeps every handled stock object for as long as the context lives.
        /// </summary>
        private readonly HashSet<ProductStock> _savedStock = new HashSet<ProductStock>();

        static PTEntities()
        {
            // Runs once per application domain before any context is used. A null initializer
            // means Entity Framework neither creates nor checks the schema, so the tables must
            // already match this model.
            Database.SetInitializer<PTEntities>(null);
        }

        /// <summary>
        /// Reads the connection string named PTEntities from the application configuration; without
        /// such an entry the context cannot be used.
        /// </summary>
        public PTEntities()
            : base("name=PTEntities")
        {
        }

        /// <summary>
        /// The DbContext constructor fills in each set, and each maps to a dbo table named after
        /// its entity class.
        /// </summary>
        public virtual DbSet<BrandSuppliers> BrandSuppliers { get; set; }
        public virtual DbSet<Brands> Brands { get; set; }
        public virtual DbSet<CampaignDiscount> CampaignDiscount { get; set; }
        public virtual DbSet<CampaignDiscountDetails> CampaignDiscountDetails { get; set; }
        public virtual DbSet<CashSettlement> CashSettlement { get; set; }
        public virtual DbSet<Categories> Categories { get; set; }
        public virtual DbSet<CategoryTurnover> CategoryTurnover { get; set; }
        public virtual DbSet<ClientDetails> ClientDetails { get; set; }
        public virtual DbSet<ComboProducts> ComboProducts { get; set; }
        public virtual DbSet<ConnectedProductsDetails> ConnectedProductsDetails { get; set; }
        public virtual DbSet<Customers> Customers { get; set; }
        public virtual DbSet<DepartmentDetails> DepartmentDetails { get; set; }
        public virtual DbSet<JournalEvents> JournalEvents { get; set; }
        public virtual DbSet<LoginHistory> LoginHistory { get; set; }
        public virtual DbSet<NetTurnover> NetTurnover { get; set; }
        public virtual DbSet<OrderDetails> OrderDetails { get; set; }
        public virtual DbSet<OrderPayments> OrderPayments { get; set; }
        public virtual DbSet<Orders> Orders { get; set; }
        public virtual DbSet<ParkedOrders> ParkedOrders { get; set; }
        public virtual DbSet<PaymentMethodTurnover> PaymentMethodTurnover { get; set; }
        public virtual DbSet<PaymentTypes> PaymentTypes { get; set; }
        public virtual DbSet<Permissions> Permissions { get; set; }
        public virtual DbSet<PosDetails> PosDetails { get; set; }
        public virtual DbSet<PosModules> PosModules { get; set; }
        public virtual DbSet<PosSettings> PosSettings { get; set; }
        public virtual DbSet<ProductKitchenPrinters> ProductKitchenPrinters { get; set; }
        public virtual DbSet<ProductPrinters> ProductPrinters { get; set; }
        public virtual DbSet<ProductStock> ProductStock { get; set; }
        public virtual DbSet<ProductSuppliers> ProductSuppliers { get; set; }
        public virtual DbSet<ProductUnit> ProductUnit { get; set; }
        public virtual DbSet<ProductVariants> ProductVariants { get; set; }
        public virtual DbSet<Products> Products { get; set; }
        public virtual DbSet<ReturnVatTurnover> ReturnVatTurnover { get; set; }
        public virtual DbSet<SASettings> SASettings { get; set; }
        public virtual DbSet<ServerParkedOrders> ServerParkedOrders { get; set; }
        public virtual DbSet<SupplierContactPersons> SupplierContactPersons { get; set; }
        public virtual DbSet<Suppliers> Suppliers { get; set; }
        public virtual DbSet<SupportContactDetails> SupportContactDetails { get; set; }
        public virtual DbSet<SyncDetails> SyncDetails { get; set; }
        public virtual DbSet<TempFolders> TempFolders { get; set; }
        public virtual DbSet<TempGroups> TempGroups { get; set; }
        public virtual DbSet<TempRooms> TempRooms { get; set; }
        public virtual DbSet<TempTables> TempTables { get; set; }
        public virtual DbSet<TempTileProducts> TempTileProducts { get; set; }
        public virtual DbSet<TempTiles> TempTiles { get; set; }
        public virtual DbSet<UserGroupPermissions> UserGroupPermissions { get; set; }
        public virtual DbSet<UserGroups> UserGroups { get; set; }
        public virtual DbSet<UserTurnover> UserTurnover { get; set; }
        public virtual DbSet<Users> Users { get; set; }
        public virtual DbSet<VariantGroupValues> VariantGroupValues { get; set; }
        public virtual DbSet<VariantGroups> VariantGroups { get; set; }
        public virtual DbSet<VatRate> VatRate { get; set; }
        public virtual DbSet<VatTurnover> VatTurnover { get; set; }
        public virtual DbSet<Waste> Waste { get; set; }
        public virtual DbSet<ZReportCounters> ZReportCounters { get; set; }
        public virtual DbSet<ZipCode> ZipCode { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema("dbo");
            // Table names stay the class names: ProductStock maps to dbo.ProductStock, not
            // dbo.ProductStocks.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Without this convention an int key is not store-generated: only keys marked
            // DatabaseGenerated Identity get their value from the database, and all others must be
            // set by the caller.
            modelBuilder.Conventions.Remove<StoreGeneratedIdentityKeyConvention>();
            // Both abstract bases are left out of the model, so each derived type maps alone to
            // its own table with the inherited columns, with no inheritance mapping or
            // discriminator.
            modelBuilder.Ignore<ParkedOrderLine>();
            modelBuilder.Ignore<SettlementRow>();
            // Every DateTime becomes a SQL datetime. Its range begins in 1753, so an unset
            // non-null DateTime fails on save, and times are rounded to about 3 ms.
            modelBuilder.Properties<System.DateTime>().Configure(c => c.HasColumnType("datetime"));
            // Any entity's Quantity or InStock gets three decimals, so 1.5 is stored as 1.500;
            // decimals not matched here or below keep the default (18,2).
            modelBuilder.Properties<decimal>().Where(p => p.Name == "Quantity" || p.Name == "InStock").Configure(c => c.HasPrecision(18, 3));
            // Matches only decimal properties; the double multipliers map to float and are not
            // affected.
            modelBuilder.Properties<decimal>().Where(p => p.Name.EndsWith("Multiplier")).Configure(c => c.HasPrecision(18, 4));

            var products = modelBuilder.Entity<Products>();
            // Each child row must belong to a product through its ProductId (ParentProductId for
            // combos); the children have no navigation back to Products.
            products.HasMany(p => p.ProductVariants).WithRequired().HasForeignKey(v => v.ProductId);
            products.HasMany(p => p.ComboProducts).WithRequired().HasForeignKey(c => c.ParentProductId);
            products.HasMany(p => p.ConnectedProductsDetails).WithRequired().HasForeignKey(c => c.ProductId);
            products.HasMany(p => p.ProductSuppliers).WithRequired().HasForeignKey(s => s.ProductId);
        }

        // DAOs that switch AutoDetectChangesEnabled off still get their changes saved: the changes of the entities
        // that are not change-tracking proxies (Products, new objects) are detected here, and those entities are
        // detached once saved so that the detection stays cheap (query them again to change them again).
        public override int SaveChanges()
        {
            // Read first because this flag decides both the extra change detection and the
            // detaching after the save.
            bool manual = !Configuration.AutoDetectChangesEnabled;
            // Runs before change detection so that the stock rows it adds and the values it copies
            // are included in this save.
            SaveProductStock();
            if (manual)
                ChangeTracker.DetectChanges();
            int saved = base.SaveChanges();
            if (manual)
                foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Unchanged && !(e.Entity is IEntityWithChangeTracker)).ToList())
                    entry.State = EntityState.Detached;
            return saved;
        }

        // ProductStock has one row per product: the stock listed on a tracked product is inserted or copied into that row.
        private void SaveProductStock()
        {
            // Deleted products and null lists are skipped; ToList takes a snapshot because adding
            // stock entries below changes the tracker.
            foreach (var product in ChangeTracker.Entries<Products>().Where(e => e.State != EntityState.Deleted && e.Entity.ProductStock != null).Select(e => e.Entity).ToList())
            {
                // _savedStock.Add returns false for an object already handled, so each stock
                // object is processed once, and null entries are skipped. An object is recorded
                // even when the check below then skips it.
                foreach (var stock in product.ProductStock.Where(s => s != null && _savedStock.Add(s)).ToList())
                {
                    // A stock object that is already tracked, such as one queried from
                    // ProductStock, is saved by normal change tracking instead.
                    if (Entry(stock).State != EntityState.Detached)
                        continue;
                    // Find searches the tracked entities first, then the database.
                    var row = ProductStock.Find(product.ProductId);
                    if (row == null)
                    {
                        // Example: for product 7 with no stock row, the listed object itself is
                        // inserted with key 7. If two objects are listed, the second one finds the
                        // first through Find and overwrites its values, so the last one listed
                        // wins.
                        stock.ProductId = product.ProductId;
                        ProductStock.Add(stock);
                    }
                    else
                    {
                        // Only the values are copied and the listed object stays detached: a row
                        // holding InStock 3 becomes 5 when the product lists 5.
                        row.InStock = stock.InStock;
                        row.UpdatedDateTime = stock.UpdatedDateTime;
                    }
                }
            }
        }
    }
}
