/*
 * Runs each Utilidades method against the shared in-memory database that the base class loads
 * once. Each test first seeds its own rows with Utilidades.Insert, then calls one method and
 * compares a column of the returned table, reader or value. The database is never reset between
 * tests. Each test method therefore keys its rows on its own nit or user (u1a, u7, u13z and so on)
 * and filters by that key, because a shared key would let one test see another's rows. Several
 * tests also assert that the connection ends Closed after the call.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Beneficios_Tributarios.clases;
using Xunit;

namespace Beneficios_Tributarios.Tests
{
    public class UtilidadesPruebas : PruebaConSustituto
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh Utilidades, but the
        /// rows it inserts persist for the whole run.
        /// </summary>
        private readonly Utilidades utilidades = new Utilidades();

        [Fact]
        public void ConsultarUnValorDaUnoSoloConUnaFila()
        {
            // 'u1b' gets two rows and 'u1z' none. The three asserts therefore expect 1 only for
            // exactly one matching row, and 0 both for no row and for two rows.
            utilidades.Insert("INSERT INTO Fiscalizacion.tblRestriccion (nit, bloqueo) VALUES ('u1a', 0), ('u1b', 0), ('u1b', 1)");
            Assert.Equal(0, utilidades.ConsultarUnValor("SELECT nit FROM Fiscalizacion.tblRestriccion WHERE nit = 'u1z'"));
            Assert.Equal(1, utilidades.ConsultarUnValor("SELECT nit FROM Fiscalizacion.tblRestriccion WHERE nit = 'u1a'"));
            Assert.Equal(0, utilidades.ConsultarUnValor("SELECT nit FROM Fiscalizacion.tblRestriccion WHERE nit = 'u1b'"));
            Assert.Equal(ConnectionState.Closed, utilidades.ObjConection.State);
        }

        [Fact]
        public void ConsultarTodoTraeLasFilas()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.Logins (Usuario, Nombre) VALUES ('u2', 'Ana'), ('u2', 'Luis')");
            DataSet objSet = utilidades.ConsultarTodo("SELECT Nombre FROM Fiscalizacion.Logins WHERE Usuario = 'u2'");
            // The expected order, Ana then Luis, is the insertion order, since the query has no
            // ORDER BY.
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(objSet.Tables[0], "Nombre"));
            Assert.Equal(ConnectionState.Closed, utilidades.ObjConection.State);
        }

        [Fact]
        public void ConsultarTodoReaderLeeLasFilas()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.Logins (Usuario, Nombre) VALUES ('u3', 'Ana'), ('u3', 'Luis')");
            // Columna disposes the reader, and the next assertion expects that to have left the
            // connection closed.
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(utilidades.ConsultarTodoReader("SELECT Nombre FROM Fiscalizacion.Logins WHERE Usuario = 'u3'")));
            Assert.Equal(ConnectionState.Closed, utilidades.ObjConection.State);
        }

        [Fact]
        public void InsertDaLasFilasCambiadasYCeroSiFalla()
        {
            // A two-row VALUES list must give 2. A missing table must give 0 rather than throw,
            // with the failure text left in StrErrores.
            Assert.Equal(2, utilidades.Insert("INSERT INTO Fiscalizacion.Logins (Usuario) VALUES ('u4'), ('u4')"));
            Assert.Equal(0, utilidades.Insert("INSERT INTO Fiscalizacion.NoExiste (Usuario) VALUES ('u4')"));
            Assert.NotNull(utilidades.StrErrores);
        }

        /// <summary>
        /// The four cases tie each outcome to its message: rows changed, no row matched, SET
        /// NOCOUNT ON (so the server sends no row count), and a missing table.
        /// </summary>
        [Theory]
        [InlineData("UPDATE Fiscalizacion.Logins SET Contrase = 'nueva' WHERE Usuario = 'u5'", "Se realizo correctamente")]
        [InlineData("UPDATE Fiscalizacion.Logins SET Contrase = 'nueva' WHERE Usuario = 'u5z'", "Se produjo un error")]
        [InlineData("SET NOCOUNT ON; UPDATE Fiscalizacion.Logins SET Contrase = 'nueva' WHERE Usuario = 'u5'", "No se pudo realizar el cambio de contraseña")]
        [InlineData("UPDATE Fiscalizacion.NoExiste SET Contrase = 'nueva'", "Se produjo un error")]
        public void UpdateInformaSegunLasFilasCambiadas(string sentencia, string mensaje)
        {
            // This insert runs before each of the four cases, so 'u5' rows accumulate across them.
            utilidades.Insert("INSERT INTO Fiscalizacion.Logins (Usuario) VALUES ('u5')");
            Assert.Equal(mensaje, utilidades.Update(sentencia));
        }

        /// <summary>
        /// Success is expected only when exactly one row is deleted. Two rows ('u6b'), no row
        /// ('u6z') and an unknown count under SET NOCOUNT ON each give a failure message.
        /// </summary>
        [Theory]
        [InlineData("INSERT INTO Fiscalizacion.Logins (Usuario) VALUES ('u6a')", "DELETE FROM Fiscalizacion.Logins WHERE Usuario = 'u6a'", "Se eliminó correctamente")]
        [InlineData("INSERT INTO Fiscalizacion.Logins (Usuario) VALUES ('u6b'), ('u6b')", "DELETE FROM Fiscalizacion.Logins WHERE Usuario = 'u6b'", "No existe Usuario")]
        [InlineData("INSERT INTO Fiscalizacion.Logins (Usuario) VALUES ('u6c')", "DELETE FROM Fiscalizacion.Logins WHERE Usuario = 'u6z'", "No existe Usuario")]
        [InlineData("INSERT INTO Fiscalizacion.Logins (Usuario) VALUES ('u6d')", "SET NOCOUNT ON; DELETE FROM Fiscalizacion.Logins WHERE Usuario = 'u6d'", "No se pudo Eliminar")]
        public void DeleteSoloAceptaUnaFila(string insercion, string sentencia, string mensaje)
        {
            utilidades.Insert(insercion);
            Assert.Equal(mensaje, utilidades.Delete(sentencia));
        }

        [Fact]
        public void TeceroConsutarPredialPorNitTraeLasFilasDelNit()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.tblPredial (TERNUMDOC, Nombres_Apellidos) VALUES ('u7', 'Ana'), ('u7', 'Luis'), ('u7z', 'Otro')");
            // The 'u7z' row must be left out, so the method is expected to match TERNUMDOC
            // exactly, not by prefix.
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(utilidades.TeceroConsutarPredialPorNit("u7"), "Nombres_Apellidos"));
        }

        [Fact]
        public void TeceroConsutarIndustriaPorNitTraeLasFilasDelNit()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.tblIndustria (TERNUMDOC, Nombres_Apellidos) VALUES ('u8', 'Ana'), ('u8', 'Luis'), ('u8z', 'Otro')");
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(utilidades.TeceroConsutarIndustriaPorNit("u8"), "Nombres_Apellidos"));
        }

        [Fact]
        public void TerceroCobrocoactivoConsultarTraeLasFilasDelNit()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.tblCobroCoactivo (TERNUMDOC, Nombres_Apellidos) VALUES ('u9', 'Ana'), ('u9', 'Luis'), ('u9z', 'Otro')");
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(utilidades.TerceroCobrocoactivoConsultar("u9"), "Nombres_Apellidos"));
        }

        [Fact]
        public void RestriccionVerificarRegistroPorNitSoloConBloqueoCero()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.tblRestriccion (nit, bloqueo) VALUES ('u10a', 0), ('u10b', 1)");
            // True is expected only where bloqueo is 0. 'u10b' has a row, but with bloqueo 1.
            Assert.True(utilidades.RestriccionVerificarRegistroPorNit("u10a"));
            Assert.False(utilidades.RestriccionVerificarRegistroPorNit("u10b"));
        }

        [Fact]
        public void RegistroPorNitDependenciaVerificarFiltraPorLaDependencia()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.contribuyente (Nit_CC, Nombres_Apellidos, TipoDependenciaProceso) VALUES ('u11', 'Ana', 4), ('u11', 'Luis', 4), ('u11', 'Otro', 1)");
            // The rows with TipoDependenciaProceso 4 are kept and the one with 1 is dropped, so
            // the test relies on CobroCoactivo standing for 4.
            DataTable tabla = utilidades.RegistroPorNitDependenciaVerificar("u11", EnumTipoDependenciaProceso.CobroCoactivo);
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(tabla, "Nombres_Apellidos"));
        }

        [Fact]
        public void TipoDependenciaProcesoConsutarPorNitDaUnaPorFila()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.contribuyente (Nit_CC, TipoDependenciaProceso) VALUES ('u12', 1), ('u12', 4)");
            // One entry per row, in insertion order. An unknown nit gives an empty list, not null.
            Assert.Equal(new List<int> { 1, 4 }, utilidades.TipoDependenciaProcesoConsutarPorNit("u12"));
            Assert.Empty(utilidades.TipoDependenciaProcesoConsutarPorNit("u12z"));
        }

        [Fact]
        public void VerificarSiEstaEnBDFiscalizacionTraeLasFilasDelNit()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.contribuyente (Nit_CC) VALUES ('u13'), ('u13'), ('u13z')");
            // 'u13' has two rows and both are expected back, so duplicates are not merged.
            Assert.Equal(new List<object> { "u13", "u13" }, Columna(utilidades.VerificarSiEstaEnBDFiscalizacion("u13"), "Nit_CC"));
        }

        [Fact]
        public void verificarDobleFiltraPorProcesoEImpuesto()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.contribuyente (Nit_CC, Nombres_Apellidos, TipoDependenciaProceso, Tipoimpuesto) VALUES ('u14', 'Ana', 4, 2), ('u14', 'Luis', 4, 2), ('u14', 'Otro', 4, 3), ('u14', 'Otro', 1, 2)");
            // Only rows matching both values stay: ('Otro', 4, 3) fails on Tipoimpuesto and
            // ('Otro', 1, 2) fails on TipoDependenciaProceso.
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(utilidades.verificarDoble("u14", 4, 2), "Nombres_Apellidos"));
        }

        [Fact]
        public void ConsultarTraeLosDatosDeContacto()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.contribuyente (Nit_CC, Nombres_Apellidos, Telefono, Email, Dir_Notifi) VALUES ('u15', 'Ana', '300', 'ana@correo.co', 'Calle 1')");
            // The row's ItemArray must hold exactly these five columns, in this order.
            Assert.Equal(new object[] { "u15", "Ana", "300", "ana@correo.co", "Calle 1" }, utilidades.Consultar("u15").Rows[0].ItemArray);
        }

        [Fact]
        public void rolesTraeElUsuario()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.Logins (Usuario, Contrase, Nombre, Perfil, autorizacion) VALUES ('u16', 'clave', 'Ana', 'Fiscalizador', 'S')");
            Assert.Equal(new object[] { "u16", "clave", "Ana", "Fiscalizador", "S" }, utilidades.roles("u16").Rows[0].ItemArray);
        }

        [Fact]
        public void VerificarEstadoSoloConEstadoUno()
        {
            utilidades.Insert("INSERT INTO Fiscalizacion.contribuyente (Nit_CC, Estado) VALUES ('u17a', 1), ('u17a', 1), ('u17a', 0), ('u17b', 0)");
            // Two of the three 'u17a' rows have Estado 1, so 2 rows are expected. 'u17b' has only
            // Estado 0 and gives none.
            Assert.Equal(2, utilidades.VerificarEstado("u17a").Rows.Count);
            Assert.Empty(utilidades.VerificarEstado("u17b").Rows);
        }

        [Fact]
        public void ConexionApuntaADesarrollo()
        {
            SqlConnection objConection = utilidades.Conexion();
            // The port after the comma, 14330, is the one the base class parsed to start the
            // server. The connection is expected back unopened.
            Assert.Equal("127.0.0.1,14330", objConection.DataSource);
            Assert.Equal("DESARROLLO", objConection.Database);
            Assert.Equal(ConnectionState.Closed, objConection.State);
        }
    }
}
