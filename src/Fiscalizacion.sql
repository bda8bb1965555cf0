-- Schema and stored procedures read by Utilidades; runs on SQL Server and in the stand-in.
CREATE SCHEMA Fiscalizacion
GO
CREATE TABLE Fiscalizacion.contribuyente (
    Nit_CC nvarchar(20) NOT NULL,
    Nombres_Apellidos nvarchar(200),
    Telefono nvarchar(50),
    Email nvarchar(100),
    Dir_Notifi nvarchar(200),
    TipoDependenciaProceso int,
    Estado int,
    Fecha nvarchar(10),
    Hora nvarchar(8),
    Comentario nvarchar(500),
    Tipoimpuesto int
)
GO
CREATE TABLE Fiscalizacion.tblRestriccion (nit nvarchar(20) NOT NULL, bloqueo int NOT NULL)
GO
CREATE TABLE Fiscalizacion.Logins (
    Usuario nvarchar(50) NOT NULL,
    Contrase nvarchar(100),
    Nombre nvarchar(200),
    Perfil nvarchar(50),
    autorizacion nvarchar(50)
)
GO
-- One table for each system: property tax, industry tax and coactive collection.
CREATE TABLE Fiscalizacion.tblPredial (TERNUMDOC nvarchar(20) NOT NULL, Nombres_Apellidos nvarchar(200), Telefono nvarchar(50), Email nvarchar(100), Dir_Notifi nvarchar(200))
GO
CREATE TABLE Fiscalizacion.tblIndustria (TERNUMDOC nvarchar(20) NOT NULL, Nombres_Apellidos nvarchar(200), Telefono nvarchar(50), Email nvarchar(100), Dir_Notifi nvarchar(200))
GO
CREATE TABLE Fiscalizacion.tblCobroCoactivo (TERNUMDOC nvarchar(20) NOT NULL, Nombres_Apellidos nvarchar(200), Telefono nvarchar(50), Email nvarchar(100), Dir_Notifi nvarchar(200))
GO
CREATE PROCEDURE Fiscalizacion.spDatosContribuyentePredialConsultar @TERNUMDOC nvarchar(20) AS
SELECT TERNUMDOC, Nombres_Apellidos, Telefono, Email, Dir_Notifi FROM Fiscalizacion.tblPredial WHERE TERNUMDOC = @TERNUMDOC
GO
CREATE PROCEDURE Fiscalizacion.spDatosContribuyenteIndustriaConsultar @TERNUMDOC nvarchar(20) AS
SELECT TERNUMDOC, Nombres_Apellidos, Telefono, Email, Dir_Notifi FROM Fiscalizacion.tblIndustria WHERE TERNUMDOC = @TERNUMDOC
GO
CREATE PROCEDURE Fiscalizacion.spTerceroCobrocoactivoConsultar @TERNUMDOC nvarchar(20) AS
SELECT TERNUMDOC, Nombres_Apellidos, Telefono, Email, Dir_Notifi FROM Fiscalizacion.tblCobroCoactivo WHERE TERNUMDOC = @TERNUMDOC
GO
