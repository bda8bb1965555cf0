using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Beneficios_Tributarios
{
   /// <summary>
   /// Same query helpers, but each call opens its own connection built by Conexion(). Each method
   /// closes it before returning, except ConsultarTodoReader, whose connection closes with its reader.
   /// </summary>
   public class Utilidades_Alcaldia
    {
        private SqlConnection objConection;
        private SqlCommand objCommand;
        private SqlDataReader objReader;
        private SqlDataAdapter objDataAdapter;
        private DataSet objSet;

        private String strErrores;
        private String strCadenaconexion;

        private String strSql;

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

        public SqlConnection Conexion()
        {
            objConection = new SqlConnection(ConfigurationManager.ConnectionStrings["conexionAlcaldia"].ConnectionString);
            return ObjConection;
        }

        /// <summary>
        /// Unlike the other class, an exception here yields 0. Its message is then kept in
        /// StrErrores, which tells a failed query apart from a result without exactly one row.
        /// </summary>
        public int ConsultarUnValor(String Consulta)
        {
            int cantidad = 0;

            try
            {
                // Conexion() assigns objConection before returning it, which is why Open on the
                // field opens this command's connection.
                objCommand = new SqlCommand(Consulta, Conexion());
                objConection.Open();
                objReader = objCommand.ExecuteReader(CommandBehavior.CloseConnection);

                while (objReader.Read())
                {
                    cantidad++;
                }
                objReader.Close();

                if (cantidad == 1)
                {
                    return 1;
                }

                return 0;
            }
            catch (Exception ex)
            {
                strErrores = ex.Message;
                return 0;
            }

        }

        public DataSet ConsultarTodo(String Consulta)
        {
            try
            {
                objCommand = new SqlCommand(Consulta, Conexion());
                objConection.Open();
                objDataAdapter = new SqlDataAdapter(objCommand);
                objSet = new DataSet();
                objDataAdapter.Fill(objSet);
                return objSet;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                objConection.Close();
            }
        }

        /// <summary>
        /// The returned reader holds the connection open until the caller closes the reader.
        /// </summary>
        public SqlDataReader ConsultarTodoReader(String Consulta)
        {
            try
            {
                objCommand = new SqlCommand(Consulta, Conexion());
                objConection.Open();
                objReader = objCommand.ExecuteReader(CommandBehavior.CloseConnection);

                return objReader;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
