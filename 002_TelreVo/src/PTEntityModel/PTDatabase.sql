CREATE DATABASE [SelviNix]
GO
USE [SelviNix]
GO
CREATE TABLE [dbo].[Brands](
	[BrandId] [int] NOT NULL,
	[BrandName] [nvarchar](max) NULL,
	[Notes] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_Brands] PRIMARY KEY CLUSTERED ([BrandId] ASC)
)
GO
CREATE TABLE [dbo].[BrandSuppliers](
	[BrandId] [int] NOT NULL,
	[SupplierId] [int] NOT NULL,
	CONSTRAINT [PK_BrandSuppliers] PRIMARY KEY CLUSTERED ([BrandId] ASC, [SupplierId] ASC)
)
GO
CREATE TABLE [dbo].[CampaignDiscount](
	[CampaignDiscountId] [int] NOT NULL,
	[Name] [nvarchar](max) NULL,
	[StartAt] [datetime] NOT NULL,
	[EndAt] [datetime] NOT NULL,
	[CreatedAt] [datetime] NOT NULL,
	[UpdatedAt] [datetime] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_CampaignDiscount] PRIMARY KEY CLUSTERED ([CampaignDiscountId] ASC)
)
GO
CREATE TABLE [dbo].[CampaignDiscountDetails](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CampaignDiscountId] [int] NOT NULL,
	[ProductId] [int] NOT NULL,
	[IsTakeaway] [bit] NOT NULL,
	[SpecialProductPriceExclVat] [decimal](18, 2) NOT NULL,
	[SpecialProductPriceInclVat] [decimal](18, 2) NOT NULL,
	[VatrateMultiplier] [decimal](18, 4) NOT NULL,
	[VatratePercent] [decimal](18, 2) NOT NULL,
	[SpecialTaProductPriceExclVat] [decimal](18, 2) NULL,
	[SpecialTaProductPriceInclVat] [decimal](18, 2) NULL,
	[TakeawayVatrateMultiplier] [decimal](18, 4) NULL,
	[TakeawayVatratePercent] [decimal](18, 2) NULL,
	CONSTRAINT [PK_CampaignDiscountDetails] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[CashSettlement](
	[CashSettlementId] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementNumber] [int] NULL,
	[PosId] [int] NOT NULL,
	[UserId] [int] NOT NULL,
	[UserName] [nvarchar](max) NULL,
	[CashSettlementDate] [datetime] NOT NULL,
	[CreatedDateTime] [datetime] NOT NULL,
	[IsZReport] [bit] NOT NULL,
	[Comments] [nvarchar](max) NULL,
	[TerminalResponse] [nvarchar](max) NULL,
	[SignDate] [datetime] NULL,
	[SignTime] [time](7) NULL,
	[OpeningBalance] [decimal](18, 2) NULL,
	[CalculatedCashBalance] [decimal](18, 2) NULL,
	[CountedCash] [decimal](18, 2) NULL,
	[DifferenceInCashBalance] [decimal](18, 2) NULL,
	[NightSafeCash] [decimal](18, 2) NULL,
	[RemainingCash] [decimal](18, 2) NULL,
	[CashWithdraw] [decimal](18, 2) NULL,
	[IssuedGiftCards] [decimal](18, 2) NULL,
	[IssuedGiftCardsTransactions] [int] NULL,
	[IssuedCreditNotes] [decimal](18, 2) NULL,
	[IssuedCreditNotesTransactions] [int] NULL,
	[TotalRoundOff] [decimal](18, 2) NULL,
	[SumTerminal] [decimal](18, 2) NULL,
	[SumTerminalManual] [decimal](18, 2) NULL,
	[SumTurnover] [decimal](18, 2) NULL,
	[SumVat] [decimal](18, 2) NULL,
	[SumReturnTurnover] [decimal](18, 2) NULL,
	[SumReturnVat] [decimal](18, 2) NULL,
	[GrandTotalSales] [decimal](18, 2) NULL,
	[GrandTotalReturns] [decimal](18, 2) NULL,
	[GrandTotalNet] [decimal](18, 2) NULL,
	[SumNetTurnover] [decimal](18, 2) NULL,
	[SumNetVat] [decimal](18, 2) NULL,
	[ServerCashSettlementId] [int] NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	[FailSyncAttemptCount] [tinyint] NOT NULL,
	[SyncAttemptDate] [datetime] NULL,
	CONSTRAINT [PK_CashSettlement] PRIMARY KEY CLUSTERED ([CashSettlementId] ASC)
)
GO
CREATE TABLE [dbo].[Categories](
	[CategoryId] [int] NOT NULL,
	[CategoryName] [nvarchar](max) NULL,
	[CategoryImage] [nvarchar](max) NULL,
	[ParentCategoryId] [int] NOT NULL,
	[SortOrder] [smallint] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_Categories] PRIMARY KEY CLUSTERED ([CategoryId] ASC)
)
GO
CREATE TABLE [dbo].[CategoryTurnover](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementId] [int] NOT NULL,
	[CategoryId] [int] NULL,
	[CategoryName] [nvarchar](max) NULL,
	[VatRatePercent] [decimal](18, 2) NOT NULL,
	[Turnover] [decimal](18, 2) NULL,
	[Vat] [decimal](18, 2) NULL,
	[TotalProducts] [int] NULL,
	CONSTRAINT [PK_CategoryTurnover] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[ClientDetails](
	[ClientId] [tinyint] NOT NULL,
	[ClientName] [nvarchar](max) NULL,
	[ClientNumber] [nvarchar](max) NULL,
	[Address] [nvarchar](max) NULL,
	[ZipCode] [nvarchar](max) NULL,
	[Location] [nvarchar](max) NULL,
	[PhoneNumber] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	[Url] [nvarchar](max) NULL,
	[ClientImage] [nvarchar](max) NULL,
	[Comment] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_ClientDetails] PRIMARY KEY CLUSTERED ([ClientId] ASC)
)
GO
CREATE TABLE [dbo].[ComboProducts](
	[ComboProductId] [int] NOT NULL,
	[ParentProductId] [int] NOT NULL,
	[ChildProductId] [int] NOT NULL,
	[ChildProductName] [nvarchar](max) NULL,
	[Quantity] [decimal](18, 3) NOT NULL,
	[VatRateMultiplier] [float] NOT NULL,
	[VatRatePercent] [float] NOT NULL,
	[TakeAwayVatRateMultiplier] [float] NOT NULL,
	[TakeAwayVatRatePercent] [float] NOT NULL,
	CONSTRAINT [PK_ComboProducts] PRIMARY KEY CLUSTERED ([ComboProductId] ASC)
)
GO
CREATE TABLE [dbo].[ConnectedProductsDetails](
	[Id] [int] NOT NULL,
	[ProductId] [int] NOT NULL,
	[ConnectedProductId] [int] NOT NULL,
	[IsPerUnit] [bit] NOT NULL,
	[IsForce] [bit] NOT NULL,
	[IsEditable] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[CreatedAt] [datetime] NOT NULL,
	[UpdatedAt] [datetime] NULL,
	[CreatedBy] [int] NULL,
	[UpdatedBy] [int] NULL,
	CONSTRAINT [PK_ConnectedProductsDetails] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[Customers](
	[CustomerId] [int] IDENTITY(1,1) NOT NULL,
	[CustomerUuid] [uniqueidentifier] NOT NULL,
	[ServerCustomerId] [int] NULL,
	[CustomerName] [nvarchar](max) NULL,
	[Address] [nvarchar](max) NULL,
	[ZipCode] [nvarchar](max) NULL,
	[Location] [nvarchar](max) NULL,
	[PhoneNumber] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[CreatedDateTime] [datetime] NULL,
	[CreatedBy] [int] NULL,
	[UpdatedDateTime] [datetime] NULL,
	[UpdatedBy] [int] NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	[FailSyncAttemptCount] [tinyint] NOT NULL,
	[SyncAttemptDate] [datetime] NULL,
	CONSTRAINT [PK_Customers] PRIMARY KEY CLUSTERED ([CustomerId] ASC)
)
GO
CREATE TABLE [dbo].[DepartmentDetails](
	[DepartmentId] [int] NOT NULL,
	[DepartmentName] [nvarchar](max) NULL,
	[CompanyName] [nvarchar](max) NULL,
	[OrgNumber] [nvarchar](max) NULL,
	[Type] [nvarchar](max) NULL,
	[Address] [nvarchar](max) NULL,
	[ZipCode] [nvarchar](max) NULL,
	[Location] [nvarchar](max) NULL,
	[PhoneNumber] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	[Url] [nvarchar](max) NULL,
	[DepartmentImage] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[IsCurrentDepartment] [bit] NOT NULL,
	CONSTRAINT [PK_DepartmentDetails] PRIMARY KEY CLUSTERED ([DepartmentId] ASC)
)
GO
CREATE TABLE [dbo].[JournalEvents](
	[EventId] [nvarchar](32) NOT NULL,
	[EventType] [nvarchar](max) NULL,
	[EventText] [nvarchar](max) NULL,
	[EventDate] [datetime] NOT NULL,
	[EventTime] [time](7) NOT NULL,
	[TransId] [nvarchar](max) NULL,
	[EmpId] [nvarchar](max) NULL,
	[PosId] [int] NOT NULL,
	CONSTRAINT [PK_JournalEvents] PRIMARY KEY CLUSTERED ([EventId] ASC)
)
GO
CREATE TABLE [dbo].[LoginHistory](
	[LoginHistoryId] [bigint] IDENTITY(1,1) NOT NULL,
	[ServerLoginHistoryId] [bigint] NULL,
	[LoginHistoryUuid] [uniqueidentifier] NOT NULL,
	[UserId] [int] NOT NULL,
	[PosId] [int] NOT NULL,
	[LoginDateTime] [datetime] NOT NULL,
	[LogoutDateTime] [datetime] NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	[FailSyncAttemptCount] [tinyint] NOT NULL,
	[SyncAttemptDate] [datetime] NULL,
	CONSTRAINT [PK_LoginHistory] PRIMARY KEY CLUSTERED ([LoginHistoryId] ASC)
)
GO
CREATE TABLE [dbo].[NetTurnover](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementId] [int] NOT NULL,
	[VatRateTitle] [nvarchar](max) NULL,
	[VatRatePercent] [decimal](18, 2) NOT NULL,
	[Turnover] [decimal](18, 2) NULL,
	[Vat] [decimal](18, 2) NULL,
	CONSTRAINT [PK_NetTurnover] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[OrderDetails](
	[OrderDetailId] [int] IDENTITY(1,1) NOT NULL,
	[OrderId] [int] NOT NULL,
	[LineNumber] [int] NOT NULL,
	[ProductId] [int] NOT NULL,
	[ProductName] [nvarchar](max) NULL,
	[Quantity] [decimal](18, 3) NOT NULL,
	[ProductPriceInclVat] [decimal](18, 2) NOT NULL,
	[ProductPriceExclVat] [decimal](18, 2) NOT NULL,
	[TotalProductPriceInclVat] [decimal](18, 2) NOT NULL,
	[TotalProductPriceExclVat] [decimal](18, 2) NOT NULL,
	[TotalVatAmount] [decimal](18, 2) NOT NULL,
	[PurchasePrice] [decimal](18, 2) NULL,
	[VatRateMultiplier] [float] NOT NULL,
	[VatRatePercent] [decimal](18, 2) NULL,
	[DiscountPercentage] [real] NULL,
	[ProductDiscount] [decimal](18, 2) NULL,
	[TotalProductDiscount] [decimal](18, 2) NULL,
	[SubTotal] [decimal](18, 2) NOT NULL,
	[VatAmount] [decimal](18, 2) NOT NULL,
	[IsCombo] [bit] NOT NULL,
	[ComboParentProductId] [int] NULL,
	[ChildProductsOnReceipt] [bit] NOT NULL,
	[CartIndexUuid] [uniqueidentifier] NULL,
	[WeightUnit] [nvarchar](max) NULL,
	[Comment] [nvarchar](max) NULL,
	[IsProductDefective] [bit] NOT NULL,
	CONSTRAINT [PK_OrderDetails] PRIMARY KEY CLUSTERED ([OrderDetailId] ASC)
)
GO
CREATE TABLE [dbo].[OrderPayments](
	[OrderPaymentId] [int] IDENTITY(1,1) NOT NULL,
	[OrderId] [int] NOT NULL,
	[LineNumber] [int] NOT NULL,
	[PaymentMethodId] [int] NOT NULL,
	[Amount] [decimal](18, 2) NOT NULL,
	[PaidAmount] [decimal](18, 2) NULL,
	[TerminalOperator] [nvarchar](max) NULL,
	[TerminalText] [nvarchar](max) NULL,
	[ReferenceNumber] [nvarchar](max) NULL,
	[CreatedDateTime] [datetime] NOT NULL,
	[UpdatedDateTime] [datetime] NOT NULL,
	CONSTRAINT [PK_OrderPayments] PRIMARY KEY CLUSTERED ([OrderPaymentId] ASC)
)
GO
CREATE TABLE [dbo].[Orders](
	[OrderId] [int] IDENTITY(1,1) NOT NULL,
	[OrderUuid] [uniqueidentifier] NOT NULL,
	[PosId] [int] NOT NULL,
	[PosUserId] [int] NOT NULL,
	[CustomerId] [int] NULL,
	[ReceiptNumber] [nvarchar](max) NULL,
	[ReceiptType] [nvarchar](max) NULL,
	[ReceiptTypeValue] [nvarchar](max) NULL,
	[ReceiptCopyCount] [tinyint] NULL,
	[ReceiptCopyCountSyncStatus] [int] NOT NULL,
	[TotalPriceInclVat] [decimal](18, 2) NOT NULL,
	[TotalPriceExclVat] [decimal](18, 2) NOT NULL,
	[TotalDiscount] [decimal](18, 2) NULL,
	[AverageDiscountPercentage] [real] NULL,
	[RoundOffAmount] [decimal](18, 2) NULL,
	[TotalPay] [decimal](18, 2) NOT NULL,
	[TotalVat] [decimal](18, 2) NOT NULL,
	[Comments] [nvarchar](max) NULL,
	[OrderReference] [nvarchar](max) NULL,
	[ReportingDate] [datetime] NOT NULL,
	[IsReturn] [bit] NOT NULL,
	[ReturnOrderNumber] [nvarchar](max) NULL,
	[ReturnOrderUuid] [uniqueidentifier] NULL,
	[ReturnPaymentDescription] [nvarchar](max) NULL,
	[OrderHandlingReceiptNumber] [nvarchar](max) NULL,
	[IsTakeaway] [bit] NOT NULL,
	[CreatedDateTime] [datetime] NOT NULL,
	[UpdatedDateTime] [datetime] NOT NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	[FailSyncAttemptCount] [tinyint] NOT NULL,
	[SyncAttemptDate] [datetime] NULL,
	CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([OrderId] ASC)
)
GO
CREATE TABLE [dbo].[ParkedOrders](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[ParkedOrderUuid] [uniqueidentifier] NOT NULL,
	[RowNumberUuid] [uniqueidentifier] NOT NULL,
	[CartIndexUuid] [uniqueidentifier] NOT NULL,
	[TableId] [int] NOT NULL,
	[PosId] [int] NOT NULL,
	[CustomerId] [int] NULL,
	[LineNumber] [tinyint] NOT NULL,
	[ProductId] [int] NOT NULL,
	[ProductName] [nvarchar](max) NULL,
	[Comment] [nvarchar](max) NULL,
	[WeightUnit] [nvarchar](max) NULL,
	[Quantity] [decimal](18, 3) NOT NULL,
	[ProductPriceInclVat] [decimal](18, 2) NOT NULL,
	[ProductPriceExclVat] [decimal](18, 2) NOT NULL,
	[TotalProductPriceInclVat] [decimal](18, 2) NOT NULL,
	[TotalProductPriceExclVat] [decimal](18, 2) NOT NULL,
	[TotalVatAmount] [decimal](18, 2) NOT NULL,
	[SubTotal] [decimal](18, 2) NOT NULL,
	[PurchasePrice] [decimal](18, 2) NULL,
	[VatRateMultiplier] [float] NOT NULL,
	[VatRatePercent] [decimal](18, 2) NULL,
	[DiscountPercentage] [real] NULL,
	[ProductDiscount] [decimal](18, 2) NULL,
	[TotalProductDiscount] [decimal](18, 2) NULL,
	[NormalPriceInclVat] [decimal](18, 2) NULL,
	[NormalPriceExclVat] [decimal](18, 2) NULL,
	[TakeAwayPriceInclVat] [decimal](18, 2) NULL,
	[TakeAwayPriceExclVat] [decimal](18, 2) NULL,
	[OldProductPriceInclVat] [decimal](18, 2) NULL,
	[OldProductPriceExclVat] [decimal](18, 2) NULL,
	[SpecialProductPriceInclVat] [decimal](18, 2) NULL,
	[SpecialProductPriceExclVat] [decimal](18, 2) NULL,
	[ComboParentProductId] [int] NULL,
	[IsCombo] [bit] NOT NULL,
	[IsCampaign] [bit] NULL,
	[IsConnectedProduct] [bit] NOT NULL,
	[HasConnectedProduct] [bit] NOT NULL,
	[IsPerUnit] [bit] NULL,
	[IsForce] [bit] NULL,
	[IsEditable] [bit] NULL,
	[IsTakeAway] [bit] NOT NULL,
	[IsPriceChanged] [bit] NOT NULL,
	[IsLocked] [bit] NOT NULL,
	[IsBonged] [bit] NOT NULL,
	[IsPaymentDone] [bit] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[CreatedBy] [int] NOT NULL,
	[CreatedDateTime] [datetime] NOT NULL,
	[UpdatedBy] [int] NULL,
	[UpdatedDateTime] [datetime] NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	[FailSyncAttemptCount] [tinyint] NOT NULL,
	[SyncAttemptDate] [datetime] NULL,
	CONSTRAINT [PK_ParkedOrders] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[PaymentMethodTurnover](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementId] [int] NOT NULL,
	[PaymentTypeId] [int] NOT NULL,
	[PaymentType] [nvarchar](max) NULL,
	[Amount] [decimal](18, 2) NULL,
	[NumberOfTransactions] [int] NULL,
	CONSTRAINT [PK_PaymentMethodTurnover] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[PaymentTypes](
	[PaymentTypeId] [tinyint] NOT NULL,
	[PaymentType] [nvarchar](max) NULL,
	[Comments] [nvarchar](max) NULL,
	CONSTRAINT [PK_PaymentTypes] PRIMARY KEY CLUSTERED ([PaymentTypeId] ASC)
)
GO
CREATE TABLE [dbo].[Permissions](
	[PermissionId] [int] NOT NULL,
	[PermissionName] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	CONSTRAINT [PK_Permissions] PRIMARY KEY CLUSTERED ([PermissionId] ASC)
)
GO
CREATE TABLE [dbo].[PosDetails](
	[PosId] [int] NOT NULL,
	[DepartmentId] [int] NOT NULL,
	[PosName] [nvarchar](max) NULL,
	[PosNumber] [nvarchar](max) NULL,
	[PosDesign] [nvarchar](max) NULL,
	[UniqueKey] [nvarchar](max) NULL,
	[Comments] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_PosDetails] PRIMARY KEY CLUSTERED ([PosId] ASC)
)
GO
CREATE TABLE [dbo].[PosModules](
	[ModuleKey] [nvarchar](100) NOT NULL,
	[ModuleId] [int] NOT NULL,
	[ModuleName] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_PosModules] PRIMARY KEY CLUSTERED ([ModuleKey] ASC)
)
GO
CREATE TABLE [dbo].[PosSettings](
	[PosId] [int] NOT NULL,
	[ReceiptAction] [nvarchar](max) NULL,
	[ReceiptLogo] [nvarchar](max) NULL,
	[UseCustomerDisplay] [bit] NOT NULL,
	[CustomerDisplayLine1] [nvarchar](max) NULL,
	[CustomerDisplayLine2] [nvarchar](max) NULL,
	[AskPinNumber] [bit] NOT NULL,
	[IsAllowAddCustomer] [bit] NOT NULL,
	[IsAllowChangePrice] [bit] NOT NULL,
	[ReceiptBottomText] [nvarchar](max) NULL,
	[GiftCardBottomText] [nvarchar](max) NULL,
	[CreditNotesBottomText] [nvarchar](max) NULL,
	[TerminalOperator] [nvarchar](max) NULL,
	[PointConnectionType] [nvarchar](max) NULL,
	[PointConnectionValue] [nvarchar](max) NULL,
	[PointLogLevel] [int] NULL,
	[CustomerDisplayModel] [nvarchar](max) NULL,
	[CustomerDisplayComPort] [nvarchar](max) NULL,
	[KitchenPrinterIp1] [nvarchar](max) NULL,
	[KitchenPrinterIp2] [nvarchar](max) NULL,
	[KitchenPrinterIp3] [nvarchar](max) NULL,
	[KitchenPrinterIp4] [nvarchar](max) NULL,
	[KitchenPrinterIp5] [nvarchar](max) NULL,
	[ReceiptPrinterIp] [nvarchar](max) NULL,
	[ReceiptPrinterPort] [nvarchar](max) NULL,
	[IsDisplayCostPrice] [bit] NOT NULL,
	[LogoOption] [nvarchar](max) NULL,
	[AppVersion] [nvarchar](max) NULL,
	[IsInvoicePayment] [bit] NOT NULL,
	[DisableZReportIfActiveTable] [bit] NOT NULL,
	[IsIntegratedTerminal] [bit] NOT NULL,
	[IsManualTerminal] [bit] NOT NULL,
	[IsIntegratedDrawer] [bit] NOT NULL,
	[UseOsk] [bit] NOT NULL,
	[DisableZReportIfHoldOrder] [bit] NOT NULL,
	[CashDrawerName] [nvarchar](max) NULL,
	[DrawerConnectionType] [nvarchar](max) NULL,
	[QuickPayMethod] [nvarchar](max) NULL,
	[IsPrintNGo] [bit] NOT NULL,
	[CreatedDateTime] [datetime] NOT NULL,
	[CreatedBy] [int] NOT NULL,
	[UpdatedDateTime] [datetime] NULL,
	[UpdatedBy] [int] NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	[FailSyncAttemptCount] [tinyint] NOT NULL,
	[SyncAttemptDate] [datetime] NULL,
	CONSTRAINT [PK_PosSettings] PRIMARY KEY CLUSTERED ([PosId] ASC)
)
GO
CREATE TABLE [dbo].[ProductKitchenPrinters](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[ProductId] [int] NOT NULL,
	[KitchenPrinterId] [int] NOT NULL,
	CONSTRAINT [PK_ProductKitchenPrinters] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[ProductPrinters](
	[ProductPrinterId] [int] NOT NULL,
	[ProductId] [int] NOT NULL,
	[PrinterId] [int] NOT NULL,
	CONSTRAINT [PK_ProductPrinters] PRIMARY KEY CLUSTERED ([ProductPrinterId] ASC)
)
GO
CREATE TABLE [dbo].[Products](
	[ProductId] [int] NOT NULL,
	[CategoryId] [int] NOT NULL,
	[BrandId] [int] NULL,
	[VatRateId] [int] NOT NULL,
	[TakeAwayVatRateId] [int] NULL,
	[ProductUnitId] [int] NULL,
	[WeightUnitId] [int] NULL,
	[ParentId] [bigint] NULL,
	[Barcode] [nvarchar](max) NULL,
	[ProductNumber] [nvarchar](max) NULL,
	[ProductName] [nvarchar](max) NULL,
	[Description] [nvarchar](max) NULL,
	[ProductImage] [nvarchar](max) NULL,
	[PriceExclVat] [decimal](18, 2) NOT NULL,
	[PriceInclVat] [decimal](18, 2) NOT NULL,
	[PurchasePrice] [decimal](18, 2) NOT NULL,
	[TakeAwayPriceExclVat] [decimal](18, 2) NOT NULL,
	[TakeAwayPriceInclVat] [decimal](18, 2) NOT NULL,
	[Weight] [real] NOT NULL,
	[ShowOnWeb] [bit] NOT NULL,
	[PrintOnBong] [bit] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[HasVariant] [bit] NOT NULL,
	[IsCombo] [bit] NOT NULL,
	[IsTakeAway] [bit] NOT NULL,
	[StockControl] [bit] NOT NULL,
	[ChildProductsOnReceipt] [bit] NOT NULL,
	[RequireWeight] [bit] NOT NULL,
	[IsInvoiceFeeProduct] [bit] NOT NULL,
	CONSTRAINT [PK_Products] PRIMARY KEY CLUSTERED ([ProductId] ASC)
)
GO
CREATE TABLE [dbo].[ProductStock](
	[ProductId] [int] NOT NULL,
	[InStock] [decimal](18, 3) NOT NULL,
	[UpdatedDateTime] [datetime] NOT NULL,
	CONSTRAINT [PK_ProductStock] PRIMARY KEY CLUSTERED ([ProductId] ASC)
)
GO
CREATE TABLE [dbo].[ProductSuppliers](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[ProductId] [int] NOT NULL,
	[SupplierId] [int] NOT NULL,
	CONSTRAINT [PK_ProductSuppliers] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[ProductUnit](
	[ProductUnitId] [int] NOT NULL,
	[Unit] [nvarchar](max) NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_ProductUnit] PRIMARY KEY CLUSTERED ([ProductUnitId] ASC)
)
GO
CREATE TABLE [dbo].[ProductVariants](
	[ProductVariantId] [int] NOT NULL,
	[ProductId] [int] NOT NULL,
	[VariantGroupId] [int] NOT NULL,
	[VariantValueId] [int] NOT NULL,
	CONSTRAINT [PK_ProductVariants] PRIMARY KEY CLUSTERED ([ProductVariantId] ASC)
)
GO
CREATE TABLE [dbo].[ReturnVatTurnover](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementId] [int] NOT NULL,
	[VatRateTitle] [nvarchar](max) NULL,
	[VatRatePercent] [decimal](18, 2) NOT NULL,
	[Turnover] [decimal](18, 2) NULL,
	[Vat] [decimal](18, 2) NULL,
	[TotalProducts] [int] NULL,
	CONSTRAINT [PK_ReturnVatTurnover] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[SASettings](
	[Id] [int] NOT NULL,
	[Code] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	CONSTRAINT [PK_SASettings] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[ServerParkedOrders](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[ParkedOrderUuid] [uniqueidentifier] NOT NULL,
	[RowNumberUuid] [uniqueidentifier] NOT NULL,
	[CartIndexUuid] [uniqueidentifier] NOT NULL,
	[TableId] [int] NOT NULL,
	[PosId] [int] NOT NULL,
	[CustomerId] [int] NULL,
	[LineNumber] [tinyint] NOT NULL,
	[ProductId] [int] NOT NULL,
	[ProductName] [nvarchar](max) NULL,
	[Comment] [nvarchar](max) NULL,
	[WeightUnit] [nvarchar](max) NULL,
	[Quantity] [decimal](18, 3) NOT NULL,
	[ProductPriceInclVat] [decimal](18, 2) NOT NULL,
	[ProductPriceExclVat] [decimal](18, 2) NOT NULL,
	[TotalProductPriceInclVat] [decimal](18, 2) NOT NULL,
	[TotalProductPriceExclVat] [decimal](18, 2) NOT NULL,
	[TotalVatAmount] [decimal](18, 2) NOT NULL,
	[SubTotal] [decimal](18, 2) NOT NULL,
	[PurchasePrice] [decimal](18, 2) NULL,
	[VatRateMultiplier] [float] NOT NULL,
	[VatRatePercent] [decimal](18, 2) NULL,
	[DiscountPercentage] [real] NULL,
	[ProductDiscount] [decimal](18, 2) NULL,
	[TotalProductDiscount] [decimal](18, 2) NULL,
	[NormalPriceInclVat] [decimal](18, 2) NULL,
	[NormalPriceExclVat] [decimal](18, 2) NULL,
	[TakeAwayPriceInclVat] [decimal](18, 2) NULL,
	[TakeAwayPriceExclVat] [decimal](18, 2) NULL,
	[OldProductPriceInclVat] [decimal](18, 2) NULL,
	[OldProductPriceExclVat] [decimal](18, 2) NULL,
	[SpecialProductPriceInclVat] [decimal](18, 2) NULL,
	[SpecialProductPriceExclVat] [decimal](18, 2) NULL,
	[ComboParentProductId] [int] NULL,
	[IsCombo] [bit] NOT NULL,
	[IsCampaign] [bit] NULL,
	[IsConnectedProduct] [bit] NOT NULL,
	[HasConnectedProduct] [bit] NOT NULL,
	[IsPerUnit] [bit] NULL,
	[IsForce] [bit] NULL,
	[IsEditable] [bit] NULL,
	[IsTakeAway] [bit] NOT NULL,
	[IsPriceChanged] [bit] NOT NULL,
	[IsLocked] [bit] NOT NULL,
	[IsBonged] [bit] NOT NULL,
	[IsPaymentDone] [bit] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[CreatedBy] [int] NOT NULL,
	[CreatedDateTime] [datetime] NOT NULL,
	[UpdatedBy] [int] NULL,
	[UpdatedDateTime] [datetime] NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	CONSTRAINT [PK_ServerParkedOrders] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[SupplierContactPersons](
	[Id] [int] NOT NULL,
	[SupplierId] [int] NOT NULL,
	[SupplierContactName] [nvarchar](max) NULL,
	[PhoneNumber] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	CONSTRAINT [PK_SupplierContactPersons] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[Suppliers](
	[SupplierId] [int] NOT NULL,
	[SupplierName] [nvarchar](max) NULL,
	[OrgNumber] [nvarchar](max) NULL,
	[CustomerNumber] [nvarchar](max) NULL,
	[Address] [nvarchar](max) NULL,
	[ZipCode] [nvarchar](max) NULL,
	[Location] [nvarchar](max) NULL,
	[PhoneNumber] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	[Url] [nvarchar](max) NULL,
	[Notes] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_Suppliers] PRIMARY KEY CLUSTERED ([SupplierId] ASC)
)
GO
CREATE TABLE [dbo].[SupportContactDetails](
	[SupportContactDetailsId] [int] NOT NULL,
	[SupportName] [nvarchar](max) NULL,
	[Phone] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	CONSTRAINT [PK_SupportContactDetails] PRIMARY KEY CLUSTERED ([SupportContactDetailsId] ASC)
)
GO
CREATE TABLE [dbo].[SyncDetails](
	[TableName] [nvarchar](100) NOT NULL,
	[LastSyncDate] [datetime] NULL,
	CONSTRAINT [PK_SyncDetails] PRIMARY KEY CLUSTERED ([TableName] ASC)
)
GO
CREATE TABLE [dbo].[TempFolders](
	[FolderId] [int] NOT NULL,
	[FolderName] [nvarchar](max) NULL,
	[FolderColor] [nvarchar](max) NULL,
	[FolderImage] [nvarchar](max) NULL,
	[FolderX] [tinyint] NOT NULL,
	[FolderY] [tinyint] NOT NULL,
	[GroupId] [int] NULL,
	[ParentFolderId] [smallint] NULL,
	CONSTRAINT [PK_TempFolders] PRIMARY KEY CLUSTERED ([FolderId] ASC)
)
GO
CREATE TABLE [dbo].[TempGroups](
	[GroupId] [int] NOT NULL,
	[GroupName] [nvarchar](max) NULL,
	[GroupColor] [nvarchar](max) NULL,
	[GroupX] [tinyint] NOT NULL,
	[GroupY] [tinyint] NOT NULL,
	[IsDefaultSelected] [bit] NOT NULL,
	CONSTRAINT [PK_TempGroups] PRIMARY KEY CLUSTERED ([GroupId] ASC)
)
GO
CREATE TABLE [dbo].[TempRooms](
	[RoomId] [int] NOT NULL,
	[RoomName] [nvarchar](max) NULL,
	[SortOrder] [int] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_TempRooms] PRIMARY KEY CLUSTERED ([RoomId] ASC)
)
GO
CREATE TABLE [dbo].[TempTables](
	[TableId] [int] NOT NULL,
	[RoomId] [int] NOT NULL,
	[TableNumber] [int] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_TempTables] PRIMARY KEY CLUSTERED ([TableId] ASC)
)
GO
CREATE TABLE [dbo].[TempTileProducts](
	[TileProductsId] [int] NOT NULL,
	[TileId] [smallint] NOT NULL,
	[ProductId] [int] NOT NULL,
	[Quantity] [decimal](18, 3) NOT NULL,
	CONSTRAINT [PK_TempTileProducts] PRIMARY KEY CLUSTERED ([TileProductsId] ASC)
)
GO
CREATE TABLE [dbo].[TempTiles](
	[TileId] [int] NOT NULL,
	[GroupId] [int] NOT NULL,
	[FolderId] [int] NULL,
	[TileName] [nvarchar](max) NULL,
	[TileColor] [nvarchar](max) NULL,
	[TileImage] [nvarchar](max) NULL,
	[TileX] [tinyint] NOT NULL,
	[TileY] [tinyint] NOT NULL,
	CONSTRAINT [PK_TempTiles] PRIMARY KEY CLUSTERED ([TileId] ASC)
)
GO
CREATE TABLE [dbo].[UserGroupPermissions](
	[UserGroupId] [int] NOT NULL,
	[PermissionId] [int] NOT NULL,
	CONSTRAINT [PK_UserGroupPermissions] PRIMARY KEY CLUSTERED ([UserGroupId] ASC, [PermissionId] ASC)
)
GO
CREATE TABLE [dbo].[UserGroups](
	[UserGroupId] [int] NOT NULL,
	[UserGroupName] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_UserGroups] PRIMARY KEY CLUSTERED ([UserGroupId] ASC)
)
GO
CREATE TABLE [dbo].[Users](
	[UserId] [int] NOT NULL,
	[UserGroupId] [int] NOT NULL,
	[DepartmentId] [int] NOT NULL,
	[UserName] [nvarchar](max) NULL,
	[Password] [nvarchar](max) NULL,
	[FirstName] [nvarchar](max) NULL,
	[LastName] [nvarchar](max) NULL,
	[NameOnReceipt] [nvarchar](max) NULL,
	[SSN] [nvarchar](max) NULL,
	[Address] [nvarchar](max) NULL,
	[ZipCode] [nvarchar](max) NULL,
	[Location] [nvarchar](max) NULL,
	[PhoneNumber] [nvarchar](max) NULL,
	[Email] [nvarchar](max) NULL,
	[Url] [nvarchar](max) NULL,
	[Position] [nvarchar](max) NULL,
	[CardNumber] [nvarchar](max) NULL,
	[PinCode] [nvarchar](max) NULL,
	[UserImage] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_Users] PRIMARY KEY CLUSTERED ([UserId] ASC)
)
GO
CREATE TABLE [dbo].[UserTurnover](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementId] [int] NOT NULL,
	[UserId] [int] NOT NULL,
	[Name] [nvarchar](max) NULL,
	[Turnover] [decimal](18, 2) NULL,
	[Vat] [decimal](18, 2) NULL,
	CONSTRAINT [PK_UserTurnover] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[VariantGroups](
	[VariantGroupId] [int] NOT NULL,
	[VariantGroupName] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_VariantGroups] PRIMARY KEY CLUSTERED ([VariantGroupId] ASC)
)
GO
CREATE TABLE [dbo].[VariantGroupValues](
	[VariantValueId] [int] NOT NULL,
	[VariantGroupId] [int] NOT NULL,
	[VariantValue] [nvarchar](max) NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_VariantGroupValues] PRIMARY KEY CLUSTERED ([VariantValueId] ASC)
)
GO
CREATE TABLE [dbo].[VatRate](
	[VatRateId] [int] NOT NULL,
	[VatRateTitle] [nvarchar](max) NULL,
	[VatRatePercent] [float] NOT NULL,
	[VatRateMultiplier] [float] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_VatRate] PRIMARY KEY CLUSTERED ([VatRateId] ASC)
)
GO
CREATE TABLE [dbo].[VatTurnover](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementId] [int] NOT NULL,
	[VatRateTitle] [nvarchar](max) NULL,
	[VatRatePercent] [decimal](18, 2) NOT NULL,
	[Turnover] [decimal](18, 2) NULL,
	[Vat] [decimal](18, 2) NULL,
	CONSTRAINT [PK_VatTurnover] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[Waste](
	[WasteId] [int] IDENTITY(1,1) NOT NULL,
	[ProductId] [int] NOT NULL,
	[ProductName] [nvarchar](max) NULL,
	[Quantity] [decimal](18, 3) NOT NULL,
	[PurchasePrice] [decimal](18, 2) NOT NULL,
	[DefectType] [nvarchar](max) NULL,
	[Comment] [nvarchar](max) NULL,
	[OrderId] [int] NOT NULL,
	[OrderUuid] [uniqueidentifier] NULL,
	[PosId] [int] NOT NULL,
	[CreatedBy] [int] NOT NULL,
	[CreatedDateTime] [datetime] NOT NULL,
	[IsSyncSuccess] [bit] NOT NULL,
	[FailSyncAttemptCount] [tinyint] NOT NULL,
	[SyncAttemptDate] [datetime] NULL,
	CONSTRAINT [PK_Waste] PRIMARY KEY CLUSTERED ([WasteId] ASC)
)
GO
CREATE TABLE [dbo].[ZipCode](
	[Id] [int] NOT NULL,
	[ZipCode] [nvarchar](max) NULL,
	[City] [nvarchar](max) NULL,
	CONSTRAINT [PK_ZipCode] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[ZReportCounters](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[CashSettlementId] [int] NOT NULL,
	[CounterCode] [nvarchar](max) NULL,
	[Counter] [int] NULL,
	[Value] [decimal](18, 2) NULL,
	CONSTRAINT [PK_ZReportCounters] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO
CREATE TABLE [dbo].[Folders](
	[FolderId] [int] NOT NULL,
	[FolderName] [nvarchar](max) NULL,
	[FolderColor] [nvarchar](max) NULL,
	[FolderImage] [nvarchar](max) NULL,
	[FolderX] [tinyint] NOT NULL,
	[FolderY] [tinyint] NOT NULL,
	[GroupId] [int] NULL,
	[ParentFolderId] [smallint] NULL,
	CONSTRAINT [PK_Folders] PRIMARY KEY CLUSTERED ([FolderId] ASC)
)
GO
CREATE TABLE [dbo].[Groups](
	[GroupId] [int] NOT NULL,
	[GroupName] [nvarchar](max) NULL,
	[GroupColor] [nvarchar](max) NULL,
	[GroupX] [tinyint] NOT NULL,
	[GroupY] [tinyint] NOT NULL,
	[IsDefaultSelected] [bit] NOT NULL,
	CONSTRAINT [PK_Groups] PRIMARY KEY CLUSTERED ([GroupId] ASC)
)
GO
CREATE TABLE [dbo].[Tiles](
	[TileId] [int] NOT NULL,
	[GroupId] [int] NOT NULL,
	[FolderId] [int] NULL,
	[TileName] [nvarchar](max) NULL,
	[TileColor] [nvarchar](max) NULL,
	[TileImage] [nvarchar](max) NULL,
	[TileX] [tinyint] NOT NULL,
	[TileY] [tinyint] NOT NULL,
	CONSTRAINT [PK_Tiles] PRIMARY KEY CLUSTERED ([TileId] ASC)
)
GO
CREATE TABLE [dbo].[TileProducts](
	[TileProductsId] [int] NOT NULL,
	[TileId] [smallint] NOT NULL,
	[ProductId] [int] NOT NULL,
	[Quantity] [decimal](18, 3) NOT NULL,
	CONSTRAINT [PK_TileProducts] PRIMARY KEY CLUSTERED ([TileProductsId] ASC)
)
GO
CREATE TABLE [dbo].[Rooms](
	[RoomId] [int] NOT NULL,
	[RoomName] [nvarchar](max) NULL,
	[SortOrder] [int] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_Rooms] PRIMARY KEY CLUSTERED ([RoomId] ASC)
)
GO
CREATE TABLE [dbo].[Tables](
	[TableId] [int] NOT NULL,
	[RoomId] [int] NOT NULL,
	[TableNumber] [int] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	CONSTRAINT [PK_Tables] PRIMARY KEY CLUSTERED ([TableId] ASC)
)
GO
CREATE TABLE [dbo].[APIDetails](
	[ApiUsername] [nvarchar](max) NULL,
	[ApiPassword] [nvarchar](max) NULL
)
GO
INSERT INTO [dbo].[APIDetails] ([ApiUsername], [ApiPassword]) VALUES (N'', N'')
GO
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'AllProductStock', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'AppLog', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'BrandSuppliers', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Brands', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'CampaignDiscount', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'CampaignDiscountDetails', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Category', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ClientInfo', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ConnectedProducts', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'DepartmentDetails', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Folders', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Orders', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ParkedOrder', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'PaymentTypes', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Permissions', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'PosDetails', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'PosModules', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ProductPrinters', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ProductStock', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ProductSuppliers', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ProductUnit', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ProductVariants', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Products', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ReceiveCustomers', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Rooms', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'SASettings', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'SupplierContactPersons', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Suppliers', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'SupportContactDetails', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Tables', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'TileGroup', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'TileProducts', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Tiles', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'UserGroupPermissions', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'UserGroups', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'Users', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'VariantGroupValues', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'VariantGroups', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'VatRate', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'WasteProduct', NULL)
INSERT INTO [dbo].[SyncDetails] ([TableName], [LastSyncDate]) VALUES (N'ZipCode', NULL)
GO
