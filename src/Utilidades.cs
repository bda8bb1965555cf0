/*
 * Runs SQL against the database named by the "conexionDesarrollo" connection string, returning row
 * counts, DataSets, readers, status strings or DataTables. Every query method reaches the database
 * through ConexionDesarrollo, which builds a fresh SqlConnection on each read and stores it in
 * objConection. The methods that call objConection.Open() therefore rely on reading that property
 * first, which they do while building the command. The raw-text methods take a complete SQL string
 * from the caller, while the lookup methods bind the nit as a parameter and let
 * SqlDataAdapter.Fill open and close the connection. Commands, readers and results live in shared
 * fields that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
namespace Beneficios_Tributarios
{
    public class Utilidades
    {

        /// <summary>
        /// Holds the connection most recently created by ConexionDesarrollo or Conexion(); the
        /// raw-text methods open and close whichever connection it holds at that moment.
        /// </summary>
        private SqlConnection objConection;
        private SqlCommand objCommand;
        private SqlDataReader objReader;
        private SqlDataAdapter objDataAdapter;
        private DataSet objSet;

        private String strErrores;
        private String strCadenaconexion;

        private String strSql;

        /// <summary>
        /// Every get returns a new, unopened connection and also assigns it to objConection, which
        /// is how the later objConection.Open() calls reach the same connection the command was
        /// given.
        /// </summary>
        private SqlConnection ConexionDesarrollo
        {
            get
            {
                objConection = new SqlConnection(ConfigurationManager.ConnectionStrings["conexionDesarrollo"].ConnectionString);
                return objConection;
            }
        }

        /// <summary>
        /// Replaces objConection with a new connection from the "conexionDesarrollo" setting. It is
        /// not used by the query methods in this class, which go through ConexionDesarrollo.
        /// </summary>
        public SqlConnection Conexion()
        {
            objConection = new SqlConnection(ConfigurationManager.ConnectionStrings["conexionDesarrollo"].ConnectionString);
            return ObjConection;
        }
        /// <summary>
        /// Returns whatever connection the last query or Conexion() left in the field, possibly
        /// already closed; a value set here is replaced by the next query.
        /// </summary>
        public SqlConnection ObjConection
        {
            get { return objConection; }
            set { objConection = value; }
        }
        public SqlCommand ObjCommand
        {
            get { return objCommand; }
            set { objCommand = value; }
        }

        public string StrCadenaconexion
        {
            get { return strCadenaconexion; }
            set { strCadenaconexion = value; }
        }

        public string StrSql
        {
            get { return strSql; }
            set { strSql = value; }
        }

        public String StrErrores
        {
            get { return strErrores; }
            set { strErrores = value; }
        }

        /// <summary>
        /// Returns 1 only when the query yields exactly one row and 0 otherwise; for example, three
        /// matching rows count up to 3 and give 0, the same as no rows. Errors are not caught, so
        /// they reach the caller.
        /// </summary>
        public int ConsultarUnValor(String Consulta)
        {          
            int cantidad = 0;
            // Closing the reader also closes its connection (CommandBehavior.CloseConnection).
            objCommand = new SqlCommand(Consulta, ConexionDesarrollo);
            objConection.Open();
            objReader = objCommand.ExecuteReader(CommandBehavior.CloseConnection);            

            // Rows are only counted, never read, so the selected columns do not affect the result.
            while (objReader.Read())
            {
                cantidad++;
            }
            objReader.Close();
            if (cantidad == 1)
            {
                return 1;
            }
            else
            {
                return 0;
            }



        }

        /// <summary>
        /// Fill runs against a connection that is already open, so the adapter leaves it open
        /// afterwards; the finally block closes it.
        /// </summary>
        public DataSet ConsultarTodo(String Consulta)
        {
            try
            {
                objCommand = new SqlCommand(Consulta, ConexionDesarrollo);
                objConection.Open();
                objDataAdapter = new SqlDataAdapter(objCommand);
                objSet = new DataSet();
                objDataAdapter.Fill(objSet);
                return objSet;
            }
            catch (Exception)
            {
                // throw; rethrows the original exception with its stack trace, and the finally
                // block still closes the connection on the way out.
                throw;
            }
            finally
            {
                objConection.Close();
            }
        }
        /// <summary>
        /// The caller owns the returned reader and must close it. The reader is created with
        /// CommandBehavior.CloseConnection, so closing it also closes the connection.
        /// </summary>
        public SqlDataReader ConsultarTodoReader(String Consulta)
        {
            try
            {
                objCommand = new SqlCommand(Consulta, ConexionDesarrollo);
                objConection.Open();
                objReader  = objCommand.ExecuteReader(CommandBehavior.CloseConnection);
               
                return objReader;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the affected row count, or 0 on any exception. The exception's message is then
        /// kept in StrErrores, which tells a failed statement apart from one that changed no rows.
        /// </summary>
        public int Insert(String Consulta)
        {
            try
            {
                objCommand = new SqlCommand(Consulta, ConexionDesarrollo);
                objConection.Open();
                int resultado = objCommand.ExecuteNonQuery();
                return resultado;
            }

            catch (Exception ex)
            {
               // A successful call leaves StrErrores unchanged, so a message found there may come
               // from an earlier call.
               strErrores = ex.Message;
               return 0;
            }
            finally
            {
                objConection.Close();
            }
        }

        /// <summary>
        /// Returns a Spanish status text rather than a count: any positive row count means success,
        /// while zero affected rows and any exception both give the same generic error text, so
        /// callers cannot tell those two apart by the result.
        /// </summary>
        public String Update(String Consulta)
        {
            string mensaje;
            try
            {
                objCommand = new SqlCommand(Consulta, ConexionDesarrollo);
                objConection.Open();
                int resultado = objCommand.ExecuteNonQuery();
                // ExecuteNonQuery reports -1 when the statement returns no row count, for example
                // under SET NOCOUNT ON or for statements other than INSERT, UPDATE and DELETE.
                if (resultado == -1)
                {
                    mensaje = "No se pudo realizar el cambio de contraseña";
                    return mensaje;
                }
                else if (resultado > 0)
                {
                    mensaje = "Se realizo correctamente";
                    return mensaje;
                }
                mensaje = "Se produjo un error";
                return mensaje;

            }
            catch (Exception)
            {
                mensaje = "Se produjo un error";
                return mensaje;
            }
            finally
            {
                objConection.Close();
            }
        }

        /// <summary>
        /// Success is reported only when exactly one row is affected; a statement that deletes 0 or
        /// 2 rows, or one that throws, yields the same not-found text.
        /// </summary>
        public string Delete(String Consulta)
        {
            string mensaje;
            try
            {
                objCommand = new SqlCommand(Consulta, ConexionDesarrollo);
                objConection.Open();
                int resultado = objCommand.ExecuteNonQuery();
                if (resultado == -1)
                {
                    mensaje = "No se pudo Eliminar";
                    return mensaje;
                }
                else if (resultado == 1)
                {
                    mensaje = "Se eliminó correctamente";
                    return mensaje;
                }
                mensaje = "No existe Usuario";
                return mensaje;
            }
            catch (Exception)
            {
                mensaje = "No existe Usuario";
                return mensaje;
            }
            finally
            {
                objConection.Close();
            }
        }

        public DataTable TeceroConsutarPredialPorNit(String nit)
        {
            DataSet ds = new DataSet();

            SqlParameter parametronit = new SqlParameter();
            parametronit.ParameterName = "@TERNUMDOC";
            parametronit.Value = nit;

            // Runs the stored procedure with the nit bound to @TERNUMDOC. Fill opens the closed
            // connection itself and closes it again when done, and only the first result set is
            // returned.
            SqlCommand Cmd = new SqlCommand("[Fiscalizacion].[spDatosContribuyentePredialConsultar]", ConexionDesarrollo);
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.Add(parametronit);

            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }
        public DataTable TeceroConsutarIndustriaPorNit(String nit)
        {
            DataSet ds = new DataSet();

            SqlParameter parametronit = new SqlParameter();
            parametronit.ParameterName = "@TERNUMDOC";
            parametronit.Value = nit;

            // Same call shape as the predial lookup, against
            // spDatosContribuyenteIndustriaConsultar with the same @TERNUMDOC parameter.
            SqlCommand Cmd = new SqlCommand("[Fiscalizacion].[spDatosContribuyenteIndustriaConsultar]", ConexionDesarrollo);
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.Add(parametronit);

            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }

        public DataTable TerceroCobrocoactivoConsultar(String nit)
        {
            DataSet ds = new DataSet();

            SqlParameter parametronit = new SqlParameter();
            parametronit.ParameterName = "@TERNUMDOC";
            parametronit.Value = nit;

            // Same call shape again, against spTerceroCobrocoactivoConsultar; the first result set
            // is returned.
            SqlCommand Cmd = new SqlCommand("[Fiscalizacion].[spTerceroCobrocoactivoConsultar]", ConexionDesarrollo);
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.Add(parametronit);

            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }


        public Boolean RestriccionVerificarRegistroPorNit(String nit)
        {
            DataSet ds = new DataSet();

            // Only the nit is parameterized; the blocking filter is fixed text, so the query ends
            // in "where nit=@nit and  bloqueo=0" and any matching row makes the method return
            // true.
            string query = "select nit from Fiscalizacion.tblRestriccion where nit=@nit" + " and " + " bloqueo=" + 0;

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            // A null nit is sent as an empty string, so it matches only rows whose nit is empty.
            Cmd.Parameters.AddWithValue("@nit", nit ?? string.Empty);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            if (ds.Tables[0].Rows.Count > 0)
                return true;
            else
                return false;
        }
        public DataTable RegistroPorNitDependenciaVerificar(String nit, clases.EnumTipoDependenciaProceso tipoDependencia)
        {
            DataSet ds = new DataSet();
            
            // The enum's numeric value is appended to the SQL text: CobroCoactivo gives
            // "TipoDependenciaProceso=4" and NoAplica gives "TipoDependenciaProceso=-1".
            string query = "SELECT nit_cc, Nombres_Apellidos, Telefono, Email, Dir_Notifi, TipoDependenciaProceso FROM Fiscalizacion.contribuyente WHERE nit_cc=@nit" + " and " + " TipoDependenciaProceso=" + (int)tipoDependencia;

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            Cmd.Parameters.AddWithValue("@nit", nit ?? string.Empty);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }
        /// <summary>
        /// Returns one entry per matching contribuyente row, keeping duplicates, in the order the
        /// server returns them.
        /// </summary>
        public List<int> TipoDependenciaProcesoConsutarPorNit(String nit)
        {
            List<int> listTipoDependenciaProceso=new List<int>();
            DataSet ds = new DataSet();

            string query = "select TipoDependenciaProceso from Fiscalizacion.contribuyente where Nit_CC=@nit";

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            // A null nit is sent as DBNull; under the server's default ANSI_NULLS setting,
            // Nit_CC=NULL matches nothing, so the empty list is returned.
            Cmd.Parameters.AddWithValue("@nit", (object)nit ?? DBNull.Value);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);
            if(ds.Tables[0].Rows.Count==0)
              return listTipoDependenciaProceso;

            // Field<int> throws if a TipoDependenciaProceso value is NULL or the column is not
            // typed as int.
            listTipoDependenciaProceso = (from r in ds.Tables[0].AsEnumerable()
                                   select r.Field<int>("TipoDependenciaProceso")).ToList(); 

            return listTipoDependenciaProceso;
        }






        /// <summary>
        /// Returns the matching Nit_CC rows; callers test for presence by Rows.Count, which is 0
        /// when the nit is absent or null.
        /// </summary>
        public DataTable VerificarSiEstaEnBDFiscalizacion(String nit)
        {
            DataSet ds = new DataSet();

            string query = "select Nit_CC from Fiscalizacion.contribuyente where Nit_CC=@nit";

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            Cmd.Parameters.AddWithValue("@nit", (object)nit ?? DBNull.Value);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }

        public DataTable verificarDoble(String nit, int tipoproceso, int tipotramite)
        {
            DataSet ds = new DataSet();

            // Both ints are concatenated into the text, so tipoproceso 2 and tipotramite 1 give
            // "tipodependenciaproceso= 2 and Tipoimpuesto = 1"; only rows matching the nit and
            // both codes are returned.
            string query = "select Nit_CC, Nombres_Apellidos, Telefono, Email, Dir_Notifi, TipoDependenciaProceso, Estado, Fecha, Hora, Comentario, Tipoimpuesto from Fiscalizacion.contribuyente where Nit_CC=@nit" + " and tipodependenciaproceso= " + tipoproceso + " and Tipoimpuesto = " + tipotramite;

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            Cmd.Parameters.AddWithValue("@nit", (object)nit ?? DBNull.Value);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }

        public DataTable Consultar(String nit)
        {
            DataSet ds = new DataSet();

            string query = "select Nit_CC,Nombres_Apellidos,Telefono,Email,Dir_Notifi  from Fiscalizacion.contribuyente where Nit_CC=@nit";

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            Cmd.Parameters.AddWithValue("@nit", (object)nit ?? DBNull.Value);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }

        public DataTable roles(String nit)
        {
            DataSet ds = new DataSet();

            // The argument is compared against Usuario rather than a tax-id column; a null value
            // becomes an empty string, as in RestriccionVerificarRegistroPorNit.
            string query = "select Usuario,Contrase,Nombre,Perfil,autorizacion  from Fiscalizacion.Logins where Usuario=@nit";

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            Cmd.Parameters.AddWithValue("@nit", nit ?? string.Empty);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }

        public DataTable VerificarEstado(String nit)
        {
            DataSet ds = new DataSet();

            // Estado=1 is fixed text, so an empty table means either that the nit is missing or
            // that its rows have another Estado.
            string query = "select Nit_CC from Fiscalizacion.contribuyente where Nit_CC=@nit" + " and " + " Estado=" + 1;

            SqlCommand Cmd = new SqlCommand(query, ConexionDesarrollo);
            Cmd.CommandType = CommandType.Text;
            Cmd.Parameters.AddWithValue("@nit", (object)nit ?? DBNull.Value);
            SqlDataAdapter adaptador = new SqlDataAdapter(Cmd);
            adaptador.Fill(ds);

            return ds.Tables[0];
        }
    
    }

}
