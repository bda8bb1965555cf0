/*
 * Seeds one taxpayer, nit 800100200, across the contribuyente, tblRestriccion, Logins, tblPredial,
 * tblIndustria and tblCobroCoactivo tables. It then calls each Utilidades query with that nit, or
 * with the login agomez, and prints what comes back. The inserts must run first, because every
 * later call reads rows they create. Results that are tables go through Imprimir, one console line
 * per row, and scalar results are printed directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Beneficios_Tributarios;
using Beneficios_Tributarios.clases;

namespace Ejemplo
{
    /// <summary>
    /// A caller of the library, with src/App.config as its settings. It expects the SQL Server
    /// stand-in started with the README's command.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Utilidades utilidades = new Utilidades();
            // Only this insert's count is printed. Its TipoDependenciaProceso 4, Estado 1 and
            // Tipoimpuesto 2 are the values that RegistroPorNitDependenciaVerificar,
            // VerificarEstado and verificarDoble(…, 4, 2) below filter on, so changing them
            // empties those outputs.
            Console.WriteLine("Insert: " + utilidades.Insert("INSERT INTO Fiscalizacion.contribuyente (Nit_CC, Nombres_Apellidos, Telefono, Email, Dir_Notifi, TipoDependenciaProceso, Estado, Fecha, Hora, Comentario, Tipoimpuesto) VALUES ('800100200', 'Ana Gomez', '3001234567', 'ana@correo.co', 'Calle 10 # 5-20', 4, 1, '2026-12-13', '10:30', 'Cobro de predial', 2)"));
            utilidades.Insert("INSERT INTO Fiscalizacion.tblRestriccion (nit, bloqueo) VALUES ('800100200', 0)");
            // The 'temporal' login exists only to be removed by the Delete call further down,
            // which reports success only for exactly one matching row.
            utilidades.Insert("INSERT INTO Fiscalizacion.Logins (Usuario, Contrase, Nombre, Perfil, autorizacion) VALUES ('agomez', 'clave', 'Ana Gomez', 'Fiscalizador', 'S'), ('temporal', 'clave', 'Temporal', 'Consulta', 'N')");
            utilidades.Insert("INSERT INTO Fiscalizacion.tblPredial (TERNUMDOC, Nombres_Apellidos, Telefono, Email, Dir_Notifi) VALUES ('800100200', 'Ana Gomez', '3001234567', 'ana@correo.co', 'Calle 10 # 5-20')");
            utilidades.Insert("INSERT INTO Fiscalizacion.tblIndustria (TERNUMDOC, Nombres_Apellidos, Telefono, Email, Dir_Notifi) VALUES ('800100200', 'Ana Gomez', '3001234567', 'ana@correo.co', 'Carrera 7 # 12-04')");
            utilidades.Insert("INSERT INTO Fiscalizacion.tblCobroCoactivo (TERNUMDOC, Nombres_Apellidos, Telefono, Email, Dir_Notifi) VALUES ('800100200', 'Ana Gomez', '3001234567', 'ana@correo.co', 'Calle 10 # 5-20')");

            Console.WriteLine("ConsultarUnValor: " + utilidades.ConsultarUnValor("SELECT Usuario FROM Fiscalizacion.Logins WHERE Usuario = 'agomez'"));
            Imprimir("ConsultarTodo", utilidades.ConsultarTodo("SELECT Nit_CC, Nombres_Apellidos, Estado FROM Fiscalizacion.contribuyente").Tables[0]);
            // The using block disposes the reader once its rows are printed.
            using (SqlDataReader objReader = utilidades.ConsultarTodoReader("SELECT nit, bloqueo FROM Fiscalizacion.tblRestriccion"))
            {
                while (objReader.Read())
                {
                    Console.WriteLine("ConsultarTodoReader: " + objReader["nit"] + " | " + objReader["bloqueo"]);
                }
            }
            // This runs before roles, so the roles line shows the password as 'nueva', not
            // 'clave'.
            Console.WriteLine("Update: " + utilidades.Update("UPDATE Fiscalizacion.Logins SET Contrase = 'nueva' WHERE Usuario = 'agomez'"));
            Console.WriteLine("Delete: " + utilidades.Delete("DELETE FROM Fiscalizacion.Logins WHERE Usuario = 'temporal'"));
            Imprimir("TeceroConsutarPredialPorNit", utilidades.TeceroConsutarPredialPorNit("800100200"));
            Imprimir("TeceroConsutarIndustriaPorNit", utilidades.TeceroConsutarIndustriaPorNit("800100200"));
            Imprimir("TerceroCobrocoactivoConsultar", utilidades.TerceroCobrocoactivoConsultar("800100200"));
            Console.WriteLine("RestriccionVerificarRegistroPorNit: " + utilidades.RestriccionVerificarRegistroPorNit("800100200"));
            Imprimir("RegistroPorNitDependenciaVerificar", utilidades.RegistroPorNitDependenciaVerificar("800100200", EnumTipoDependenciaProceso.CobroCoactivo));
            Console.WriteLine("TipoDependenciaProcesoConsutarPorNit: " + string.Join(", ", utilidades.TipoDependenciaProcesoConsutarPorNit("800100200")));
            Imprimir("VerificarSiEstaEnBDFiscalizacion", utilidades.VerificarSiEstaEnBDFiscalizacion("800100200"));
            Imprimir("verificarDoble", utilidades.verificarDoble("800100200", 4, 2));
            Imprimir("Consultar", utilidades.Consultar("800100200"));
            Imprimir("roles", utilidades.roles("agomez"));
            Imprimir("VerificarEstado", utilidades.VerificarEstado("800100200"));
            // Prints only the server part of the connection string. DataSource can be read without
            // opening the connection.
            Console.WriteLine("Conexion: " + utilidades.Conexion().DataSource);

            Imprimir("Utilidades_Alcaldia.ConsultarTodo", new Utilidades_Alcaldia().ConsultarTodo("SELECT Nit_CC, Email FROM Fiscalizacion.contribuyente").Tables[0]);
        }

        /// <summary>
        /// Prints one line per row, with values in column order separated by " | ", e.g. "roles:
        /// agomez | nueva | Ana Gomez | Fiscalizador | S". An empty table prints nothing.
        /// </summary>
        private static void Imprimir(string metodo, DataTable tabla)
        {
            foreach (DataRow fila in tabla.Rows)
            {
                Console.WriteLine(metodo + ": " + string.Join(" | ", fila.ItemArray));
            }
        }
    }
}
