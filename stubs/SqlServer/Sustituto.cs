// Stand-in for SQL Server, not SQL Server itself: it speaks the TDS that System.Data.SqlClient uses
// on 127.0.0.1 and runs the statements in one in-memory SQLite database (Microsoft.Data.Sqlite).
// Start: dotnet run --project stubs/SqlServer -- PORT SCRIPT.sql...
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public static class Sustituto
    {
        private static readonly SqliteConnection objConection = new SqliteConnection("Data Source=:memory:");
        private static readonly Dictionary<string, string> procedimientos = new Dictionary<string, string>();
        private static readonly byte[] colacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const int tamanoPaquete = 4096;

        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs the scripts (batches split on GO lines, whole-line comments dropped), then serves each
        /// client on its own thread.
        /// </summary>
        public static void Iniciar(int puerto, params string[] scripts)
        {
            objConection.Open();
            bool nocount = false;
            foreach (string script in scripts)
            {
                string texto = Regex.Replace(File.ReadAllText(script), @"^\s*--.*$", "", RegexOptions.Multiline);
                foreach (string lote in Regex.Split(texto, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    Ejecutar(new BinaryWriter(Stream.Null), lote, new List<(string, object)>(), 0xFD, ref nocount);
                }
            }
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Atender(TcpClient cliente)
        {
            bool nocount = false;
            using NetworkStream red = cliente.GetStream();
            try
            {
                while (true)
                {
                    // A request may span several packets: join their bodies until the end bit.
                    byte[] cabecera = new byte[8];
                    MemoryStream cuerpo = new MemoryStream();
                    do
                    {
                        red.ReadExactly(cabecera);
                        byte[] parte = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                        red.ReadExactly(parte);
                        if ((cabecera[1] & 0x08) != 0)
                        {
                            // The pool resets the connection, and with it SET NOCOUNT.
                            nocount = false;
                        }
                        cuerpo.Write(parte);
                    } while ((cabecera[1] & 0x01) == 0);

                    MemoryStream respuesta = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(respuesta);
                    BinaryReader r = new BinaryReader(new MemoryStream(cuerpo.ToArray()));
                    switch (cabecera[0])
                    {
                        case 0x12:
                            // PRELOGIN: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS.
                            w.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0, 0 });
                            break;
                        // The login packet is never read, so any user and password are accepted
                        // and the reply always names master as the database, whatever the
                        // connection string asks for. SQL Server checks the credentials and
                        // switches to the requested database.
                        case 0x10:
                            Token(w, 0xE3, t => { t.Write((byte)1); BVarchar(t, "master"); BVarchar(t, "master"); });
                            Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(colacion); t.Write((byte)0); });
                            Token(w, 0xE3, t => { t.Write((byte)4); BVarchar(t, tamanoPaquete.ToString()); BVarchar(t, tamanoPaquete.ToString()); });
                            Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); BVarchar(t, "SqlServer"); t.Write(new byte[] { 16, 0, 0, 0 }); });
                            Fin(w, 0xFD, 0, 0, 0);
                            break;
                        case 0x01:
                            r.ReadBytes(r.ReadInt32() - 4);
                            Responder(w, Encoding.Unicode.GetString(r.ReadBytes((int)cuerpo.Length)), false, new List<(string, object)>(), ref nocount);
                            break;
                        case 0x03:
                            Rpc(w, r, ref nocount);
                            break;
                        case 0x06:
                            Fin(w, 0xFD, 0x20, 0, 0);
                            break;
                    }
                    Enviar(red, respuesta.ToArray());
                }
            }
            catch (IOException) { }
        }

        private static void Rpc(BinaryWriter w, BinaryReader r, ref bool nocount)
        {
            r.ReadBytes(r.ReadInt32() - 4);
            int largo = r.ReadUInt16();
            // 0xFFFF: a procedure id follows (10 = sp_executesql); else the procedure's name.
            string nombre = largo == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(largo * 2));
            if (largo == 0xFFFF)
            {
                r.ReadUInt16();
            }
            r.ReadUInt16();
            List<(string, object)> parametros = new List<(string, object)>();
            string texto = null;
            try
            {
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    string parametro = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    r.ReadByte();
                    parametros.Add((parametro, LeerValor(r)));
                }
                if (nombre == null)
                {
                    // sp_executesql: the statement, its declarations, then the values.
                    texto = (string)parametros[0].Item2;
                    parametros.RemoveRange(0, 2);
                }
                else
                {
                    lock (objConection)
                    {
                        // The parameter declarations between the procedure name and AS are
                        // dropped, so defaults declared there never apply here, unlike SQL Server.
                        if (!procedimientos.TryGetValue(Nombre(nombre), out texto))
                        {
                            throw new InvalidOperationException("Could not find stored procedure '" + nombre + "'.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error(w, e.Message, 0xFE);
                return;
            }
            Responder(w, texto, true, parametros, ref nocount);
        }

        private static object LeerValor(BinaryReader r)
        {
            byte tipo = r.ReadByte();
            if (tipo == 0x26)
            {
                r.ReadByte();
                int bytes = r.ReadByte();
                return bytes switch { 0 => DBNull.Value, 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            }
            if (tipo != 0xE7)
            {
                // Only integer and NVARCHAR parameters are read here, while SQL Server also
                // accepts dates, decimals and its other parameter types.
                throw new NotSupportedException("Parameter type 0x" + tipo.ToString("X2") + " is not supported by the stand-in.");
            }
            int maximo = r.ReadUInt16();
            r.ReadBytes(5);
            if (maximo == 0xFFFF)
            {
                // NVARCHAR(MAX): total length, then chunks ended by a zero length.
                if (r.ReadUInt64() == ulong.MaxValue)
                {
                    return DBNull.Value;
                }
                MemoryStream texto = new MemoryStream();
                for (int trozo = r.ReadInt32(); trozo != 0; trozo = r.ReadInt32())
                {
                    texto.Write(r.ReadBytes(trozo));
                }
                return Encoding.Unicode.GetString(texto.ToArray());
            }
            int largo = r.ReadUInt16();
            return largo == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(largo));
        }

        /// <summary>
        /// Runs a batch or an RPC and ends the reply; a failure, such as SQLite's, becomes an ERROR
        /// token and the connection stays usable.
        /// </summary>
        private static void Responder(BinaryWriter w, string texto, bool rpc, List<(string, object)> parametros, ref bool nocount)
        {
            try
            {
                Ejecutar(w, texto, parametros, rpc ? (byte)0xFF : (byte)0xFD, ref nocount);
            }
            catch (Exception e)
            {
                Error(w, e.Message, rpc ? (byte)0xFE : (byte)0xFD);
                return;
            }
            if (rpc)
            {
                w.Write((byte)0x79);
                w.Write(0);
            }
            Fin(w, rpc ? (byte)0xFE : (byte)0xFD, 0, 0, 0);
        }

        private static void Ejecutar(BinaryWriter w, string lote, List<(string, object)> parametros, byte fin, ref bool nocount)
        {
            lock (objConection)
            {
                Match procedimiento = Regex.Match(lote, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\S+).*?\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (procedimiento.Success)
                {
                    procedimientos[Nombre(procedimiento.Groups[1].Value)] = procedimiento.Groups[2].Value;
                    Fin(w, fin, 1, 0, 0);
                    return;
                }
                foreach (string sentencia in Dividir(lote).Where(s => s.Trim().Length > 0))
                {
                    Match especial = Regex.Match(sentencia, @"^\s*(?:SET\s+NOCOUNT\s+(ON|OFF)|CREATE\s+SCHEMA\s+(\w+))\s*$", RegexOptions.IgnoreCase);
                    if (especial.Groups[1].Success)
                    {
                        nocount = especial.Groups[1].Value.ToUpperInvariant() == "ON";
                        Fin(w, fin, 1, 0, 0);
                        continue;
                    }
                    using SqliteCommand objCommand = new SqliteCommand(sentencia, objConection);
                    if (especial.Groups[2].Success)
                    {
                        // CREATE SCHEMA name: an in-memory database attached under that name.
                        objCommand.CommandText = "ATTACH DATABASE ':memory:' AS @esquema";
                        objCommand.Parameters.AddWithValue("@esquema", especial.Groups[2].Value);
                    }
                    foreach ((string nombre, object valor) in parametros)
                    {
                        objCommand.Parameters.AddWithValue(nombre, valor);
                    }
                    using SqliteDataReader objReader = objCommand.ExecuteReader();
                    ushort contado = nocount ? (ushort)0x01 : (ushort)0x11;
                    if (objReader.FieldCount > 0)
                    {
                        Fin(w, fin, contado, 0xC1, Filas(w, objReader));
                        continue;
                    }
                    int comando = Array.IndexOf(new[] { "INSERT", "DELETE", "UPDATE" }, Regex.Match(sentencia, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant());
                    if (comando < 0)
                    {
                        Fin(w, fin, 0x01, 0, 0);
                    }
                    else
                    {
                        Fin(w, fin, contado, (ushort)(0xC3 + comando), objReader.RecordsAffected);
                    }
                }
            }
        }

        /// <summary>
        /// Sends COLMETADATA and the rows, and returns how many rows were sent.
        /// </summary>
        private static int Filas(BinaryWriter w, SqliteDataReader objReader)
        {
            string[] tipos = Enumerable.Range(0, objReader.FieldCount).Select(objReader.GetDataTypeName).ToArray();
            List<object[]> filas = new List<object[]>();
            while (objReader.Read())
            {
                object[] fila = new object[tipos.Length];
                objReader.GetValues(fila);
                filas.Add(fila);
            }
            bool[] entero = new bool[tipos.Length];
            w.Write((byte)0x81);
            w.Write((ushort)tipos.Length);
            for (int i = 0; i < tipos.Length; i++)
            {
                // A declared INT column, or an expression column holding integers, goes out as int.
                entero[i] = tipos[i].Contains("INT", StringComparison.OrdinalIgnoreCase) || filas.Any(f => f[i] is long) && filas.All(f => f[i] is long || f[i] is DBNull);
                w.Write(0);
                w.Write((ushort)1);
                // Any column not sent as int goes out as NVARCHAR text, so dates and decimals
                // reach the reader as strings. BIGINT, SMALLINT and TINYINT columns all arrive as
                // 4-byte int, whereas SQL Server sends each column with its own type.
                w.Write(entero[i] ? new byte[] { 0x26, 4 } : new byte[] { 0xE7, 0x40, 0x1F }.Concat(colacion).ToArray());
                BVarchar(w, objReader.GetName(i));
            }
            foreach (object[] fila in filas)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < tipos.Length; i++)
                {
                    if (entero[i])
                    {
                        w.Write(fila[i] is DBNull ? (byte)0 : (byte)4);
                        if (!(fila[i] is DBNull))
                        {
                            w.Write(Convert.ToInt32(fila[i]));
                        }
                    }
                    else if (fila[i] is DBNull)
                    {
                        w.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(fila[i], CultureInfo.InvariantCulture));
                        w.Write((ushort)texto.Length);
                        w.Write(texto);
                    }
                }
            }
            return filas.Count;
        }

        /// <summary>
        /// Splits a batch on the semicolons that stand outside quotes and brackets.
        /// </summary>
        private static IEnumerable<string> Dividir(string lote)
        {
            int inicio = 0;
            char cierre = '\0';
            for (int i = 0; i < lote.Length; i++)
            {
                if (cierre != '\0')
                {
                    cierre = lote[i] == cierre ? '\0' : cierre;
                }
                else if (lote[i] == '\'' || lote[i] == '"' || lote[i] == '[')
                {
                    cierre = lote[i] == '[' ? ']' : lote[i];
                }
                else if (lote[i] == ';')
                {
                    yield return lote.Substring(inicio, i - inicio);
                    inicio = i + 1;
                }
            }
            yield return lote.Substring(inicio);
        }

        /// <summary>
        /// [Fiscalizacion].[spX] and fiscalizacion.spx name the same procedure.
        /// </summary>
        private static string Nombre(string nombre)
        {
            return nombre.Replace("[", "").Replace("]", "").ToLowerInvariant();
        }

        private static void Fin(BinaryWriter w, byte token, ushort estado, ushort comando, long filas)
        {
            w.Write(token);
            w.Write(estado);
            w.Write(comando);
            w.Write(filas);
        }

        private static void Error(BinaryWriter w, string mensaje, byte fin)
        {
            Token(w, 0xAA, t =>
            {
                // Every failure is reported as error 50000 with severity 16 and SQLite's message,
                // instead of the number and text SQL Server would give for that failure.
                t.Write(50000);
                t.Write((byte)1);
                t.Write((byte)16);
                t.Write((ushort)mensaje.Length);
                t.Write(Encoding.Unicode.GetBytes(mensaje));
                BVarchar(t, "SqlServer");
                BVarchar(t, "");
                t.Write(1);
            });
            Fin(w, fin, 0x02, 0, 0);
        }

        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> escribir)
        {
            MemoryStream cuerpo = new MemoryStream();
            escribir(new BinaryWriter(cuerpo));
            w.Write(token);
            w.Write((ushort)cuerpo.Length);
            w.Write(cuerpo.ToArray());
        }

        private static void BVarchar(BinaryWriter w, string texto)
        {
            w.Write((byte)texto.Length);
            w.Write(Encoding.Unicode.GetBytes(texto));
        }

        /// <summary>
        /// Sends a reply in packets of the negotiated size, the last one marked as the end.
        /// </summary>
        private static void Enviar(NetworkStream red, byte[] respuesta)
        {
            int id = 1;
            for (int inicio = 0; inicio < respuesta.Length; inicio += tamanoPaquete - 8)
            {
                int largo = Math.Min(tamanoPaquete - 8, respuesta.Length - inicio);
                bool ultimo = inicio + largo == respuesta.Length;
                red.Write(new byte[] { 0x04, ultimo ? (byte)1 : (byte)0, (byte)((largo + 8) >> 8), (byte)(largo + 8), 0, 0, (byte)id++, 0 });
                red.Write(respuesta, inicio, largo);
            }
        }
    }
}
