/*
 * Tests Utilidades_Alcaldia against a live database: where its connection points, the single-value
 * query returning 1 or 0, and the two whole-result queries. Rows are seeded through
 * Utilidades.Insert first, and the shared connection is checked to be closed after each query.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace Beneficios_Tributarios.Tests
{
    public class Utilidades_AlcaldiaPruebas : PruebaConSustituto
    {
        /// <summary>
        /// xUnit builds a fresh class instance per test, so each test gets its own
        /// Utilidades_Alcaldia and ObjConection.
        /// </summary>
        private readonly Utilidades_Alcaldia alcaldia = new Utilidades_Alcaldia();

        [Fact]
        public void ConexionApuntaALaAlcaldia()
        {
            SqlConnection objConection = alcaldia.Conexion();
            Assert.Equal("127.0.0.1,14330", objConection.DataSource);
            Assert.Equal("ALCALDIA", objConection.Database);
        }

        [Fact]
        public void ConsultarUnValorDaUnoConUnaFilaYCeroSiFalla()
        {
            // Each test seeds and filters on its own Usuario value (a20, a21, a22), so rows
            // inserted by the other tests here don't match.
            new Utilidades().Insert("INSERT INTO Fiscalizacion.Logins (Usuario) VALUES ('a20')");
            Assert.Equal(1, alcaldia.ConsultarUnValor("SELECT Usuario FROM Fiscalizacion.Logins WHERE Usuario = 'a20'"));
            Assert.Equal(ConnectionState.Closed, alcaldia.ObjConection.State);
            // A missing table makes ConsultarUnValor return 0 instead of throwing, unlike
            // ConsultarTodo below.
            Assert.Equal(0, alcaldia.ConsultarUnValor("SELECT Usuario FROM Fiscalizacion.NoExiste"));
        }

        [Fact]
        public void ConsultarTodoTraeLasFilasYFallaConSqlMala()
        {
            new Utilidades().Insert("INSERT INTO Fiscalizacion.Logins (Usuario, Nombre) VALUES ('a21', 'Ana'), ('a21', 'Luis')");
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(alcaldia.ConsultarTodo("SELECT Nombre FROM Fiscalizacion.Logins WHERE Usuario = 'a21'").Tables[0], "Nombre"));
            Assert.Equal(ConnectionState.Closed, alcaldia.ObjConection.State);
            Assert.Throws<SqlException>(() => alcaldia.ConsultarTodo("SELECT Nombre FROM Fiscalizacion.NoExiste"));
        }

        [Fact]
        public void ConsultarTodoReaderLeeLasFilas()
        {
            new Utilidades().Insert("INSERT INTO Fiscalizacion.Logins (Usuario, Nombre) VALUES ('a22', 'Ana'), ('a22', 'Luis')");
            Assert.Equal(new List<object> { "Ana", "Luis" }, Columna(alcaldia.ConsultarTodoReader("SELECT Nombre FROM Fiscalizacion.Logins WHERE Usuario = 'a22'")));
            Assert.Equal(ConnectionState.Closed, alcaldia.ObjConection.State);
        }
    }
}
