-- Ralvenor: tablas propias del programa (esquema Delta y tablas sin esquema), junto a las del ERP.
-- Se ejecuta una sola vez sobre la base de datos del ERP (por ejemplo con sqlcmd -i database/schema.sql),
-- cuyas tablas ya existen: también deja las filas de SACORRELSIS que leen órdenes y descargos.
-- Items, Inventory, Customers, Providers y Sellers son además las tablas de los modelos [Table]:
-- DatabaseMigrator las compara con el modelo en cada arranque, así que aquí tienen exactamente la
-- forma que él espera (NVARCHAR(MAX) sin MaxLength, DECIMAL(18,2), clave NOT NULL).

CREATE SCHEMA Delta
GO
CREATE SCHEMA Obledex
GO

-- ---------- Rutas y pasos ----------
CREATE TABLE Delta.Steps (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Code NVARCHAR(50) NOT NULL,
    Description NVARCHAR(255) NULL,
    ShortName NVARCHAR(50) NULL,
    ProcessType INT NOT NULL DEFAULT 0,
    BaseTime DECIMAL(18,4) NOT NULL DEFAULT 0,
    BatchCapacity INT NOT NULL DEFAULT 0,
    TimePerUnit DECIMAL(18,4) NOT NULL DEFAULT 0,
    UnitOfMeasure NVARCHAR(20) NULL,
    WorkCenter NVARCHAR(100) NULL,
    RequiredOperators INT NOT NULL DEFAULT 0,
    IsActive BIT NOT NULL DEFAULT 1,
    Notes NVARCHAR(MAX) NULL,
    CreatedAt DATETIME NOT NULL DEFAULT GETDATE(),
    ModifiedAt DATETIME NULL
)
GO

CREATE TABLE Delta.Routes (
    RouteId INT IDENTITY(1,1) PRIMARY KEY,
    RouteCode NVARCHAR(50) NOT NULL,
    ItemCode NVARCHAR(50) NULL,
    ItemDescription NVARCHAR(255) NULL,
    Description NVARCHAR(255) NULL,
    IsActive BIT NULL DEFAULT 1,
    TotalSteps INT NOT NULL DEFAULT 0,
    TotalTimeMinutes DECIMAL(18,2) NOT NULL DEFAULT 0,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
    CreatedBy NVARCHAR(50) NULL,
    ModifiedBy NVARCHAR(50) NULL,
    Notes NVARCHAR(MAX) NULL
)
GO

CREATE TABLE Delta.RouteSteps (
    RouteStepId INT IDENTITY(1,1) PRIMARY KEY,
    RouteId INT NOT NULL,
    StepId INT NOT NULL,
    Sequence INT NOT NULL DEFAULT 0,
    Description NVARCHAR(255) NULL,
    ProcessType NVARCHAR(50) NULL,
    BaseTime DECIMAL(18,4) NOT NULL DEFAULT 0,
    BatchCapacity INT NOT NULL DEFAULT 0,
    TimePerUnit DECIMAL(18,4) NOT NULL DEFAULT 0,
    WorkCenter NVARCHAR(100) NULL,
    Resource NVARCHAR(100) NULL,
    IsActive BIT NOT NULL DEFAULT 1,
    StepCode NVARCHAR(50) NULL,
    StepShortName NVARCHAR(50) NULL
)
GO

CREATE TABLE Delta.ProductRouteMapping (
    ItemRouteId INT IDENTITY(1,1) PRIMARY KEY,
    ItemCode NVARCHAR(50) NOT NULL,
    RouteId INT NOT NULL,
    IsDefault BIT NOT NULL DEFAULT 0,
    Priority INT NOT NULL DEFAULT 0,
    IsActive BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE Delta.ProductBillOfMaterials (
    ItemBOMId INT IDENTITY(1,1) PRIMARY KEY,
    ParentItemCode NVARCHAR(50) NOT NULL,
    ComponentItemCode NVARCHAR(50) NOT NULL,
    ComponentDescription NVARCHAR(255) NULL,
    Quantity DECIMAL(18,4) NOT NULL DEFAULT 0,
    Unit NVARCHAR(20) NULL,
    Sequence INT NOT NULL DEFAULT 0,
    Scrap DECIMAL(18,4) NOT NULL DEFAULT 0,
    Notes NVARCHAR(MAX) NULL,
    IsActive BIT NULL DEFAULT 1
)
GO

-- ---------- Planificación ----------
CREATE TABLE Delta.PlanningConfig (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ConfigKey NVARCHAR(100) NOT NULL UNIQUE,
    ConfigValue NVARCHAR(500) NULL,
    Category NVARCHAR(100) NULL,
    Description NVARCHAR(255) NULL,
    UpdatedAt DATETIME NULL
)
GO

CREATE TABLE Delta.PlanningHoliday (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    HolidayDate DATE NOT NULL,
    DayOfWeek NVARCHAR(20) NULL,
    Description NVARCHAR(255) NULL
)
GO

CREATE TABLE Delta.PlanningMaintenance (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ResourceName NVARCHAR(100) NOT NULL,
    StartDate DATE NOT NULL,
    EndDate DATE NOT NULL,
    Description NVARCHAR(255) NULL
)
GO

CREATE TABLE Delta.ProductionPlan (
    PlanId INT IDENTITY(1,1) PRIMARY KEY,
    PlanCode NVARCHAR(50) NOT NULL,
    Method NVARCHAR(50) NULL,
    DateFrom DATETIME NOT NULL,
    DateTo DATETIME NOT NULL,
    TotalOrders INT NOT NULL DEFAULT 0,
    TotalTasks INT NOT NULL DEFAULT 0,
    TotalMinutes DECIMAL(18,2) NOT NULL DEFAULT 0,
    SafetyMarginPct DECIMAL(18,2) NOT NULL DEFAULT 0,
    ShiftCount INT NOT NULL DEFAULT 0,
    PdfFilePath NVARCHAR(500) NULL,
    CreatedBy NVARCHAR(50) NULL,
    CreatedAt DATETIME NOT NULL DEFAULT GETDATE(),
    Notes NVARCHAR(MAX) NULL,
    IsActive BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE Delta.ProductionPlanOrder (
    PlanOrderId INT IDENTITY(1,1) PRIMARY KEY,
    PlanId INT NOT NULL,
    OrderCode NVARCHAR(50) NOT NULL,
    Quantity DECIMAL(18,4) NOT NULL DEFAULT 0,
    DeliveryDate DATETIME NULL,
    CustomerCode NVARCHAR(50) NULL,
    CustomerName NVARCHAR(255) NULL,
    PlanStartDate DATETIME NULL,
    PlanEndDate DATETIME NULL,
    IsOnTime BIT NOT NULL DEFAULT 0
)
GO

CREATE TABLE Delta.ProductionPlanTask (
    PlanTaskId INT IDENTITY(1,1) PRIMARY KEY,
    PlanId INT NOT NULL,
    OrderCode NVARCHAR(50) NOT NULL,
    StepDescription NVARCHAR(255) NULL,
    WorkCenter NVARCHAR(100) NULL,
    ResourceCode NVARCHAR(50) NULL,
    ResourceDescription NVARCHAR(255) NULL,
    Sequence INT NOT NULL DEFAULT 0,
    StartDate DATETIME NOT NULL,
    EndDate DATETIME NOT NULL,
    DurationMinutes DECIMAL(18,2) NOT NULL DEFAULT 0,
    RawDurationMinutes DECIMAL(18,2) NOT NULL DEFAULT 0,
    ProcessTypeName NVARCHAR(50) NULL,
    BaseTimeMin DECIMAL(18,4) NOT NULL DEFAULT 0,
    BatchCapacity INT NOT NULL DEFAULT 0,
    TimePerUnitMin DECIMAL(18,4) NOT NULL DEFAULT 0,
    OrderQuantity DECIMAL(18,4) NOT NULL DEFAULT 0,
    Batches DECIMAL(18,4) NOT NULL DEFAULT 0,
    SafetyMarginPct DECIMAL(18,2) NOT NULL DEFAULT 0,
    CalculationFormula NVARCHAR(MAX) NULL
)
GO

-- ---------- Búsquedas y accesos ----------
CREATE TABLE Delta.SearchParameters (
    SearchType NVARCHAR(50) NOT NULL PRIMARY KEY,
    Query NVARCHAR(MAX) NOT NULL,
    IsActive BIT NOT NULL DEFAULT 1,
    ModifiedDate DATETIME NULL
)
GO

CREATE TABLE Delta.UserMenuAccess (
    UserCode NVARCHAR(50) NOT NULL,
    MenuCode NVARCHAR(50) NOT NULL,
    Description NVARCHAR(255) NULL,
    IsVisible BIT NOT NULL DEFAULT 1,
    IsEnabled BIT NOT NULL DEFAULT 1,
    Type NVARCHAR(20) NOT NULL DEFAULT 'Menu'
)
GO

CREATE TABLE Delta.UserReportAccess (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserCode NVARCHAR(50) NOT NULL,
    Menu NVARCHAR(100) NULL,
    Name NVARCHAR(255) NULL,
    Type NVARCHAR(50) NULL,
    Path NVARCHAR(500) NULL,
    IsDb BIT NOT NULL DEFAULT 0,
    Description NVARCHAR(255) NULL
)
GO

-- ---------- Recursos y operadores (ResourcesView, OperatorsView) ----------
CREATE TABLE Resources (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Code NVARCHAR(50) NOT NULL,
    Description NVARCHAR(255) NOT NULL,
    Active BIT NOT NULL DEFAULT 1,
    FechaCreacion DATETIME NULL,
    FechaModificacion DATETIME NULL
)
GO

CREATE TABLE Operators (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Code NVARCHAR(50) NOT NULL,
    Description NVARCHAR(255) NOT NULL,
    Active BIT NOT NULL DEFAULT 1,
    FechaCreacion DATETIME NULL,
    FechaModificacion DATETIME NULL
)
GO

-- ---------- Documentos propios (cobros y compras) ----------
CREATE TABLE Documents (
    DocumentNumber NVARCHAR(50) NOT NULL,
    Type NVARCHAR(10) NOT NULL,
    Descrip NVARCHAR(255) NULL,
    CustomerCode NVARCHAR(50) NULL,
    SellerCode NVARCHAR(50) NULL,
    WarehouseCode NVARCHAR(50) NULL,
    Total DECIMAL(18,2) NOT NULL DEFAULT 0,
    TaxBase DECIMAL(18,2) NOT NULL DEFAULT 0,
    TaxAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    Exempt DECIMAL(18,2) NOT NULL DEFAULT 0,
    Cash DECIMAL(18,2) NOT NULL DEFAULT 0,
    Credit DECIMAL(18,2) NOT NULL DEFAULT 0,
    Balance DECIMAL(18,2) NOT NULL DEFAULT 0,
    Factor DECIMAL(18,4) NOT NULL DEFAULT 0,
    UserCode NVARCHAR(50) NULL,
    Date DATETIME NOT NULL DEFAULT GETDATE()
)
GO

CREATE TABLE DocumentItems (
    DocumentNumber NVARCHAR(50) NOT NULL,
    Type NVARCHAR(10) NOT NULL,
    Code NVARCHAR(50) NULL,
    Descrip1 NVARCHAR(255) NULL,
    Descrip2 NVARCHAR(255) NULL,
    Descrip3 NVARCHAR(255) NULL,
    Descrip4 NVARCHAR(255) NULL,
    Descrip5 NVARCHAR(255) NULL,
    Descrip6 NVARCHAR(255) NULL,
    Descrip7 NVARCHAR(255) NULL,
    Descrip8 NVARCHAR(255) NULL,
    Descrip9 NVARCHAR(255) NULL,
    Descrip10 NVARCHAR(255) NULL,
    Cost DECIMAL(18,2) NOT NULL DEFAULT 0,
    Price DECIMAL(18,2) NOT NULL DEFAULT 0,
    Quantity DECIMAL(18,4) NOT NULL DEFAULT 0,
    IsService BIT NOT NULL DEFAULT 0,
    IsTax BIT NOT NULL DEFAULT 0,
    IsVehicle BIT NOT NULL DEFAULT 0
)
GO

-- ---------- Empresa y correlativos (Sales, FactorView, DocumentService) ----------
CREATE TABLE Company (
    Factor DECIMAL(28,4) NOT NULL DEFAULT 0
)
GO

CREATE TABLE Correlative (
    Field VARCHAR(20) NOT NULL PRIMARY KEY,
    Value INT NOT NULL DEFAULT 0
)
GO

-- Las filas que leen las pantallas al abrir: la empresa, el correlativo de cada documento de venta
-- y los del ERP para órdenes de producción, descargos y cargos.
IF NOT EXISTS (SELECT 1 FROM Company) INSERT INTO Company (Factor) VALUES (0)
GO
IF NOT EXISTS (SELECT 1 FROM Correlative WHERE Field = 'FAC') INSERT INTO Correlative (Field, Value) VALUES ('FAC', 1)
GO
IF NOT EXISTS (SELECT 1 FROM Correlative WHERE Field = 'NEV') INSERT INTO Correlative (Field, Value) VALUES ('NEV', 1)
GO
IF NOT EXISTS (SELECT 1 FROM Correlative WHERE Field = 'PRE') INSERT INTO Correlative (Field, Value) VALUES ('PRE', 1)
GO
IF NOT EXISTS (SELECT 1 FROM Correlative WHERE Field = 'DEV') INSERT INTO Correlative (Field, Value) VALUES ('DEV', 1)
GO
IF NOT EXISTS (SELECT 1 FROM SACORRELSIS WHERE FieldName = 'PrxOrd') INSERT INTO SACORRELSIS (FieldName, ValueInt) VALUES ('PrxOrd', 1)
GO
IF NOT EXISTS (SELECT 1 FROM SACORRELSIS WHERE FieldName = 'PrxDesc') INSERT INTO SACORRELSIS (FieldName, ValueInt) VALUES ('PrxDesc', 1)
GO
IF NOT EXISTS (SELECT 1 FROM SACORRELSIS WHERE FieldName = 'PrxCargo') INSERT INTO SACORRELSIS (FieldName, ValueInt) VALUES ('PrxCargo', 1)
GO

-- ---------- Tablas de los modelos [Table] (forma exacta del DatabaseMigrator) ----------
CREATE TABLE Items (
    [Code] NVARCHAR(50) NOT NULL,
    [Description] NVARCHAR(MAX) NULL,
    [Description2] NVARCHAR(MAX) NULL,
    [Description3] NVARCHAR(MAX) NULL,
    [Refere] NVARCHAR(MAX) NULL,
    [Tipo] NVARCHAR(MAX) NULL,
    [Cost] DECIMAL(18,2) NOT NULL,
    [Price1] DECIMAL(18,2) NOT NULL,
    [Price2] DECIMAL(18,2) NOT NULL,
    [Price3] DECIMAL(18,2) NOT NULL,
    [IsTax] BIT NOT NULL DEFAULT 0,
    [IsService] BIT NOT NULL DEFAULT 0,
    CONSTRAINT [PK_Items] PRIMARY KEY ([Code])
)
GO

CREATE TABLE Inventory (
    [ItemCode] NVARCHAR(50) NOT NULL,
    [WarehouseCode] NVARCHAR(50) NOT NULL,
    [WarehouseName] NVARCHAR(MAX) NULL,
    [Quantity] DECIMAL(18,2) NOT NULL,
    [ReservedQuantity] DECIMAL(18,2) NOT NULL DEFAULT 0,
    CONSTRAINT [PK_Inventory] PRIMARY KEY ([ItemCode], [WarehouseCode])
)
GO

CREATE TABLE Customers (
    [CustomerCode] NVARCHAR(50) NOT NULL,
    [Name] NVARCHAR(MAX) NULL,
    [Address] NVARCHAR(MAX) NULL,
    [Phone] NVARCHAR(MAX) NULL,
    [State] NVARCHAR(MAX) NULL,
    [City] NVARCHAR(MAX) NULL,
    [Municipality] NVARCHAR(MAX) NULL,
    [Urbanization] NVARCHAR(MAX) NULL,
    [Street] NVARCHAR(MAX) NULL,
    [House] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_Customers] PRIMARY KEY ([CustomerCode])
)
GO

CREATE TABLE Providers (
    [ProviderCode] NVARCHAR(50) NOT NULL,
    [Rif] NVARCHAR(MAX) NULL,
    [Name] NVARCHAR(MAX) NULL,
    [Address] NVARCHAR(MAX) NULL,
    [Phone] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_Providers] PRIMARY KEY ([ProviderCode])
)
GO

CREATE TABLE Sellers (
    [SellerCode] NVARCHAR(50) NOT NULL,
    [Name] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_Sellers] PRIMARY KEY ([SellerCode])
)
GO

-- ---------- Un mismo dato bajo dos nombres ----------
-- DocumentDao lee Obledex.PlanningConfig y Obledex.ProductBillOfMaterials; ProductionPlanningService
-- lee Delta.Resources, que ResourcesView mantiene como Resources.
CREATE SYNONYM Obledex.PlanningConfig FOR Delta.PlanningConfig
GO
CREATE SYNONYM Obledex.ProductBillOfMaterials FOR Delta.ProductBillOfMaterials
GO
CREATE SYNONYM Delta.Resources FOR dbo.Resources
GO
