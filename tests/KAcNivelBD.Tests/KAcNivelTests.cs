/*
 * Drives KAcNivel against the server in stubs/Server, started in-process on a free loopback port.
 * Each test gets a fresh host and a bridge logged in as admin, and restarts reuse the same address
 * so reconnection can be checked. Slow calls come from the view lento, which counts to fifteen
 * million. With a 0.2 second operation timeout on a second bridge, that slowness makes calls fail
 * on the client while the server still finishes them. The server's SQLite connection is static, so
 * tables created in earlier tests or before a restart remain visible.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KAcNivelBD;
using KAcNivelServer;
using Xunit;

namespace KAcNivelBD.Tests
{
    /// <summary>
    /// Drives KAcNivel as its COM host does against the stand-in server, hosted in-process on a
    /// free loopback port. The tests of one class run one after another, so they share the
    /// server's database safely.
    /// </summary>
    public class KAcNivelTests : IDisposable
    {
        private readonly string address;
        private ServiceHost host;
        private readonly KAcNivel bridge;
        /// <summary>
        /// Shared by every provider call of the class; the server never reads OwnerData.
        /// </summary>
        private object ownerData = null;

        public KAcNivelTests()
        {
            // Port 0 lets the system choose a free port; the listener is stopped right away so the
            // service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = Program.Start(address, "admin", "admin");
            bridge = Connect();
            // Reading lento walks a recursive query to 15000000, which takes seconds; the tests
            // use it to hold the server's database lock or to outlast short timeouts.
            Sql("CREATE VIEW IF NOT EXISTS lento AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 15000000) SELECT count(*) FROM c");
        }

        private KAcNivel Connect()
        {
            KAcNivel connected = new KAcNivel();
            connected.Set_Appserver(address, "KAcNivelWCF");
            object data;
            string error;
            // Every bridge from Connect is logged in, because the server faults any call but
            // ProgramLogin from a session without a login.
            Assert.Equal(0, connected.ProgramLogin(new object[] { "admin", "admin" }, out data, out error));
            return connected;
        }

        public void Dispose()
        {
            bridge.Dispose();
            // Abort tears the host down without waiting for open sessions to close.
            host.Abort();
        }

        /// <summary>
        /// The address stays the same, so existing bridges can reach the new host. AddUser does
        /// INSERT OR REPLACE, so a new password replaces the old one for admin.
        /// </summary>
        private void Restart(string password)
        {
            host.Close();
            host = Program.Start(address, "admin", password);
        }

        /// <summary>
        /// Packs the SQL as element 0 and the values after it, the layout EjecutarSQL expects; a
        /// nonzero result fails the test.
        /// </summary>
        private object[] Sql(string sql, params object[] values)
        {
            object rows;
            string error;
            object[] data_in = new object[values.Length + 1];
            data_in[0] = sql;
            values.CopyTo(data_in, 1);
            Assert.Equal(0, bridge.EjecutarSQL(data_in, out rows, out error));
            return (object[])rows;
        }

        private object[] Records(string providerName)
        {
            int recsOut;
            // DBNull.Value is passed when a call has no parameters.
            object parameters = DBNull.Value;
            return (object[])bridge.AS_GetRecords(providerName, -1, out recsOut, 0, "", ref parameters, ref ownerData);
        }

        /// <summary>
        /// Sets how long the calls on the bridge's current channel wait for their answer; reading
        /// the view lento takes seconds.
        /// </summary>
        private static void OperationTimeout(KAcNivel connected, double seconds)
        {
            ((IContextChannel)typeof(KAcNivel).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connected)).OperationTimeout = TimeSpan.FromSeconds(seconds);
        }

        [Fact]
        public void ProgramLogin_RefusesAWrongPasswordAndTheBridgeFailsAfterDispose()
        {
            KAcNivel other = new KAcNivel();
            other.Set_Appserver(address, "KAcNivelWCF");
            object data;
            string error;
            Assert.NotEqual(0, other.ProgramLogin(new object[] { "admin", "mala" }, out data, out error));
            Assert.Equal("Usuario o clave incorrectos para admin", error);
            Assert.Equal(0, other.ProgramLogin(new object[] { "admin", "admin" }, out data, out error));
            Assert.Equal(new object[] { "admin" }, data);
            // The server runs every query under a lock on its one connection, so other's second
            // login waits behind busy's slow read of lento and overruns its 0.2 second timeout.
            OperationTimeout(other, 0.2);
            Thread busy = new Thread(() => Sql("SELECT * FROM lento"));
            busy.Start();
            // The pause gives busy time to take the lock before the login is sent.
            Thread.Sleep(300);
            Assert.NotEqual(0, other.ProgramLogin(new object[] { "admin", "admin" }, out data, out error));
            busy.Join();
            other.Dispose();
            // After Dispose, calls on the bridge fail with a COMException.
            Assert.Throws<COMException>(() => other.BuscarFechaServidor());
        }

        [Fact]
        public void ProviderData_IsRead()
        {
            Sql("CREATE TABLE leidos (codigo INTEGER, nombre TEXT); INSERT INTO leidos VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            int recsOut;
            object parameters = DBNull.Value;
            // Count 2 keeps the first two rows of the three; SQLite returns INTEGER columns as
            // long, hence 1L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, bridge.AS_GetRecords("leidos", 2, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            // A single value is sent as the only parameter of the query.
            parameters = 3;
            Assert.Equal(new object[] { new object[] { "tres" } }, bridge.AS_GetRecords("leidos", -1, out recsOut, 0, "SELECT nombre FROM leidos WHERE codigo = ?", ref parameters, ref ownerData));
            Assert.Contains("leidos", ((string)bridge.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "codigo", "nombre" }, bridge.AS_GetParams("leidos", ref ownerData));
            // The server returns the rows whose first column, as text, equals Row, so 2 matches
            // the row (2, dos).
            Assert.Equal(new object[] { new object[] { 2L, "dos" } }, bridge.AS_RowRequest("leidos", 2, 0, ref ownerData));
            Assert.Equal(new object[] { "x", 5 }, bridge.AS_DataRequest("leidos", new object[] { "x", 5 }));
            // The test expects a DBNull.Value argument to come back as an array holding one empty
            // string.
            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("leidos", DBNull.Value));
        }

        [Fact]
        public void ProviderData_IsWritten()
        {
            Sql("CREATE TABLE escritos (codigo INTEGER, nombre TEXT)");
            int errorCount;
            // The server returns null when every row was inserted; the test expects that to reach
            // the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("escritos", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // A one-value row cannot go into the two-column table, so it fails and comes back in
            // the array of failed rows.
            Assert.Equal(new object[] { new object[] { 3 } }, bridge.AS_ApplyUpdates("escritos", new object[] { new object[] { 3 } }, -1, out errorCount, ref ownerData));
            Assert.Equal(1, errorCount);
            // The trigger reads lento after each insert, so inserting into lentos takes seconds.
            Sql("CREATE TABLE lentos (codigo INTEGER); CREATE TRIGGER lentos_lento AFTER INSERT ON lentos BEGIN SELECT * FROM lento; END");
            KAcNivel other = Connect();
            OperationTimeout(other, 0.2);
            Assert.Throws<COMException>(() => other.AS_ApplyUpdates("lentos", new object[] { new object[] { 1 } }, -1, out errorCount, ref ownerData));
            // Although the client timed out, the server still inserted the row, and exactly once.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("SELECT count(*) FROM lentos"));
            other.Dispose();
            object parameters = new object[] { 9, "c" };
            // An object[] in Params supplies the values for the placeholders, bound in order.
            bridge.AS_Execute("escritos", "INSERT INTO escritos VALUES (?, ?)", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" }, new object[] { 9L, "c" } }, Records("escritos"));
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsOrTheServerError()
        {
            // 41 bound to the first placeholder gives 41 + 1 = 42, which comes back as a long.
            Assert.Equal(new object[] { new object[] { 42L, "x" } }, Sql("SELECT ? + 1, ?", 41, "x"));
            object rows;
            string error;
            Assert.NotEqual(0, bridge.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
            Assert.Contains("syntax error", error);
            Sql("CREATE TABLE una_vez (codigo INTEGER)");
            KAcNivel other = Connect();
            OperationTimeout(other, 0.2);
            // The insert runs before the slow read, so it is done on the server when the client
            // gives up after 0.2 seconds.
            Assert.Throws<COMException>(() => other.EjecutarSQL(new object[] { "INSERT INTO una_vez VALUES (1); SELECT * FROM lento" }, out rows, out error));
            // A count of one shows that the statement ran once and was not repeated after the
            // timeout.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("SELECT count(*) FROM una_vez"));
            other.Dispose();
        }

        [Fact]
        public void SessionServices_ReachTheServerAndAnswer()
        {
            DateTime before = DateTime.Now;
            // Client and server share a process and clock, so the server's time must fall within a
            // second of the client's.
            Assert.InRange(bridge.BuscarFechaServidor(), before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
            bridge.AsignaEmpresa(new object[] { "01" });
            bridge.ActualizarSalidas("P01");
            // GenerarRMT returns the id of the row it wrote to llamadas.
            int id = bridge.GenerarRMT(new object[] { "rmt", 7 });
            object output;
            // The result is the length of the array the server received: one element, which comes
            // back as an empty string.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, output);
            bridge.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "-x", "A", "u1", out output);
            Assert.Equal(new object[] { "programas/P01", "programas/P02" }, output);
            // AsignaEmpresa and ActualizarSalidas were recorded just before GenerarRMT, so id - 2
            // is the first of the five rows. BuscarFechaServidor writes no row, and only the
            // usuario filter keeps other sessions' rows out.
            Assert.Equal(new object[]
            {
                new object[] { "AsignaEmpresa", "[01]" },
                new object[] { "ActualizarSalidas", "P01" },
                new object[] { "GenerarRMT", "[rmt, 7]" },
                new object[] { "Generic", "[]" },
                new object[] { "BuscarPathProgramaArreglo", "[[P01, P02], -x, A, u1]" },
            }, Sql("SELECT operacion, argumentos FROM llamadas WHERE id >= ? - 2 AND usuario = 'admin' ORDER BY id", id));
        }

        [Fact]
        public void RetryingCalls_ReconnectAndLogInAgainAfterAServerRestart()
        {
            Sql("CREATE TABLE reconexion (codigo INTEGER); INSERT INTO reconexion VALUES (1)");
            // After a restart the old channel is gone; Records must still answer, and the table is
            // still there because the database is static.
            Restart("admin");
            Assert.Equal(new object[] { new object[] { 1L } }, Records("reconexion"));
            Restart("admin");
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("SELECT count(*) FROM reconexion"));
            // With the password changed, logging in again fails, and the caller gets the server's
            // login message as a COMException.
            Restart("otra");
            Assert.Equal("Usuario o clave incorrectos para admin", Assert.Throws<COMException>(() => Records("reconexion")).Message);
        }

        [Fact]
        public void ServerFaults_ReachTheCallerAsComErrors()
        {
            KAcNivel other = new KAcNivel();
            other.Set_Appserver(address, "KAcNivelWCF");
            // The message of the server's fault for a session without a login reaches the caller
            // in the COMException.
            Assert.Contains("needs a successful ProgramLogin", Assert.Throws<COMException>(() => other.BuscarFechaServidor()).Message);
            other.Dispose();
            // SQLite's error for a missing table reaches the caller in the same way.
            Assert.Contains("no such table", Assert.Throws<COMException>(() => Records("no_existe")).Message);
        }

        [Fact]
        public void ExecuteAndGeneric_AreNotRetriedAfterADroppedConnection()
        {
            KAcNivel other = Connect();
            // The restart drops the connections of both bridge and other.
            Restart("admin");
            object parameters = new object[0];
            // Unlike the reads in the restart test, AS_Execute here is expected to fail instead of
            // reconnecting, and so is Generic below.
            Assert.Throws<COMException>(() => bridge.AS_Execute("llamadas", "SELECT 1", ref parameters, ref ownerData));
            object output;
            Assert.Throws<COMException>(() => other.Generic(new object[] { "g" }, out output));
            other.Dispose();
        }
    }
}
