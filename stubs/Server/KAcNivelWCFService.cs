// Stand-in for the real application server's service (see Program.cs): one instance a session,
// all sessions sharing one in-memory SQLite database, where a data provider is the table of the
// same name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KAcNivelBD.ServiceReference;

namespace KAcNivelServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KAcNivelWCFService : IKAcNivelWCF
    {
        private static readonly SqliteConnection db = OpenDatabase();
        /// <summary>
        /// The user of this session's last successful ProgramLogin; null until then.
        /// </summary>
        private string user;

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (SqliteCommand command = new SqliteCommand("CREATE TABLE usuarios (usuario TEXT PRIMARY KEY, clave TEXT); CREATE TABLE llamadas (id INTEGER PRIMARY KEY, operacion TEXT, usuario TEXT, argumentos TEXT)", connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        public static void AddUser(string user, string password)
        {
            Query("INSERT OR REPLACE INTO usuarios VALUES (?, ?)", user, password);
        }

        /// <summary>
        /// Runs sql with values bound in order and returns its rows, each an object[].
        /// </summary>
        private static object[] Query(string sql, params object[] values)
        {
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    List<object> rows = new List<object>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        private static string Table(string providerName)
        {
            return "\"" + providerName.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// A single value travels as the only parameter; null as none.
        /// </summary>
        private static object[] Values(object parameters)
        {
            return parameters as object[] ?? (parameters == null ? new object[0] : new[] { parameters });
        }

        private static string Text(object value)
        {
            object[] values = value as object[];
            return values == null ? Convert.ToString(value) : "[" + string.Join(", ", values.Select(Text)) + "]";
        }

        /// <summary>
        /// Prints the call and faults when this session has not logged in.
        /// </summary>
        private void Begin([CallerMemberName] string operation = null)
        {
            Console.WriteLine("{0}: {1}", user ?? "(no login)", operation);
            if (user == null)
            {
                throw new FaultException(operation + " needs a successful ProgramLogin in this session first");
            }
        }

        /// <summary>
        /// Records the call as a row of llamadas and returns its id.
        /// </summary>
        private int Record(object arguments, [CallerMemberName] string operation = null)
        {
            Begin(operation);
            object[] row = (object[])Query("INSERT INTO llamadas (operacion, usuario, argumentos) VALUES (?, ?, ?); SELECT last_insert_rowid()", operation, user, Text(arguments))[0];
            return Convert.ToInt32(row[0]);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Begin();
            List<object> failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Begin();
            object[] rows = CommandText == "" ? Query("SELECT * FROM " + Table(ProviderName)) : Query(CommandText, Params);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Begin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Begin();
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Begin();
            return Query("SELECT name FROM pragma_table_info(?)", ProviderName).Select(row => ((object[])row)[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Begin();
            return Query("SELECT * FROM " + Table(ProviderName)).Where(row => Convert.ToString(((object[])row)[0]) == Convert.ToString(Row)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Begin();
            Query(CommandText, Values(Params));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("{0}: ProgramLogin", pDataIN[0]);
            if (Query("SELECT usuario FROM usuarios WHERE usuario = ? AND clave = ?", pDataIN[0], pDataIN[1]).Length == 0)
            {
                pDataOUT = null;
                pStError = "Usuario o clave incorrectos para " + pDataIN[0];
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Record(pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Begin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Record(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Record(new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua });
            pDataOUT = pArrPrograma.Select(programa => (object)("programas/" + programa)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Record(pDataIN);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Record(pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Begin();
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException err)
            {
                pDataOUT = null;
                pStError = err.Message;
                return 1;
            }
        }
    }
}
