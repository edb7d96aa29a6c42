-- Stand-in for SQL Server, for tests on machines without it: the host ERP's tables that Ralvenor
-- reads and writes, with just the columns its code names (the host's own tables have more). Tests
-- run this through the stand-in before database/schema.sql (the program's own tables), as on a real
-- database.
-- The host's stored procedure TR_ADM_UPDATE_EXISTENCIAS is not here: its callers are not run.

CREATE TABLE SAPROD (
    CodProd VARCHAR(15) NOT NULL PRIMARY KEY,
    CodInst INT NULL,
    Descrip VARCHAR(60) NULL,
    Descrip2 VARCHAR(60) NULL,
    Descrip3 VARCHAR(60) NULL,
    Refere VARCHAR(15) NULL,
    Tipo VARCHAR(20) NULL,
    CostAct DECIMAL(28,4) NOT NULL DEFAULT 0,
    Precio1 DECIMAL(28,4) NOT NULL DEFAULT 0,
    Precio2 DECIMAL(28,4) NOT NULL DEFAULT 0,
    Precio3 DECIMAL(28,4) NOT NULL DEFAULT 0,
    PrecioI1 DECIMAL(28,4) NOT NULL DEFAULT 0,
    PrecioI2 DECIMAL(28,4) NOT NULL DEFAULT 0,
    PrecioI3 DECIMAL(28,4) NOT NULL DEFAULT 0
);
GO
CREATE TABLE SAINSTA (
    CodInst INT NOT NULL PRIMARY KEY,
    Descrip VARCHAR(40) NULL,
    InsPadre INT NULL
);
GO
CREATE TABLE SADEPO (
    CodUbic VARCHAR(10) NOT NULL PRIMARY KEY,
    Descrip VARCHAR(40) NULL
);
GO
CREATE TABLE SAEXIS (
    CodSucu VARCHAR(5) NULL,
    CodProd VARCHAR(15) NOT NULL,
    CodUbic VARCHAR(10) NOT NULL,
    Existen DECIMAL(28,4) NOT NULL DEFAULT 0,
    ExUnidad DECIMAL(28,4) NOT NULL DEFAULT 0,
    CantCom DECIMAL(28,4) NOT NULL DEFAULT 0,
    UpdatedAt DATETIME NULL
);
GO
CREATE TABLE SAOPEI (
    CodSucu VARCHAR(5) NULL,
    TipoOpI VARCHAR(1) NOT NULL,
    NumeroD VARCHAR(20) NOT NULL,
    Signo SMALLINT NOT NULL DEFAULT 1,
    Respon VARCHAR(60) NULL,
    CodClie VARCHAR(15) NULL,
    CodUsua VARCHAR(10) NULL,
    CodUbic VARCHAR(10) NULL,
    CodUbic2 VARCHAR(10) NULL,
    Monto DECIMAL(28,4) NOT NULL DEFAULT 0,
    FechaE DATETIME NULL,
    FechaV DATETIME NULL,
    FechaT DATETIME NULL,
    IsClose SMALLINT NOT NULL DEFAULT 0,
    UpdatedAt DATETIME NULL
);
GO
CREATE TABLE SAITEMOPI (
    CodSucu VARCHAR(5) NULL,
    TipoOpI VARCHAR(1) NOT NULL,
    NumeroD VARCHAR(20) NOT NULL,
    NroLinea INT NOT NULL,
    NroUnicoL INT NOT NULL DEFAULT 0,
    FechaE DATETIME NULL,
    CodItem VARCHAR(15) NULL,
    CodUbic VARCHAR(10) NULL,
    Signo SMALLINT NOT NULL DEFAULT 1,
    Descrip1 VARCHAR(60) NULL,
    Descrip2 VARCHAR(60) NULL,
    Descrip3 VARCHAR(60) NULL,
    Descrip4 VARCHAR(60) NULL,
    Descrip5 VARCHAR(60) NULL,
    Descrip6 VARCHAR(60) NULL,
    Descrip7 VARCHAR(60) NULL,
    Descrip8 VARCHAR(60) NULL,
    Descrip9 VARCHAR(60) NULL,
    Descrip10 VARCHAR(60) NULL,
    Cantidad DECIMAL(28,4) NOT NULL DEFAULT 0,
    CantidadA DECIMAL(28,4) NOT NULL DEFAULT 0,
    CantidadO DECIMAL(28,4) NOT NULL DEFAULT 0,
    Costo DECIMAL(28,4) NOT NULL DEFAULT 0,
    Precio DECIMAL(28,4) NOT NULL DEFAULT 0,
    TotalItem DECIMAL(28,4) NOT NULL DEFAULT 0,
    ExistAnt DECIMAL(28,4) NOT NULL DEFAULT 0,
    ExistAntU DECIMAL(28,4) NOT NULL DEFAULT 0,
    EsServ SMALLINT NOT NULL DEFAULT 0,
    UpdatedAt DATETIME NULL
);
GO
CREATE TABLE SACORRELSIS (
    FieldName VARCHAR(20) NOT NULL PRIMARY KEY,
    ValueInt INT NOT NULL DEFAULT 0
);
GO
CREATE TABLE SACLIE (
    CodClie VARCHAR(15) NOT NULL PRIMARY KEY,
    Descrip VARCHAR(60) NULL,
    Direc1 VARCHAR(60) NULL,
    Telef VARCHAR(30) NULL
);
GO
CREATE TABLE SSUSRS (
    CodUsua VARCHAR(10) NOT NULL PRIMARY KEY,
    Descrip VARCHAR(40) NULL
);
GO
