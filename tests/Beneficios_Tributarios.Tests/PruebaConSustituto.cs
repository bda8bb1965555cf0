using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SqlServer;

namespace Beneficios_Tributarios.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in once for all tests, on the port of src/App.config, with
    /// src/Fiscalizacion.sql loaded.
    /// </summary>
    public abstract class PruebaConSustituto
    {
        static PruebaConSustituto()
        {
            string servidor = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["conexionDesarrollo"].ConnectionString).DataSource;
            Sustituto.Iniciar(int.Parse(servidor.Split(',')[1]), Path.Combine(AppContext.BaseDirectory, "Fiscalizacion.sql"));
        }

        protected static List<object> Columna(DataTable tabla, string columna)
        {
            return tabla.AsEnumerable().Select(fila => fila[columna]).ToList();
        }

        /// <summary>
        /// Reads the first column of every row, then closes the reader.
        /// </summary>
        protected static List<object> Columna(SqlDataReader objReader)
        {
            List<object> valores = new List<object>();
            using (objReader)
            {
                while (objReader.Read())
                {
                    valores.Add(objReader[0]);
                }
            }
            return valores;
        }
    }
}
