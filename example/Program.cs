// Plays the COM host's part: connects KAcNivel to a server, logs in and runs a few jobs.
// Usage: mono Example.exe [host:port] [user] [password]
using System;
using KAcNivelBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without a first argument the server is taken as port 8523 on the loopback address,
            // the same default that stubs/Server/Program.cs listens on.
            string hostPort = args.Length > 0 ? args[0] : "127.0.0.1:8523";
            KAcNivel server = new KAcNivel();
            server.Set_Appserver(hostPort, "KAcNivelWCF");
            object login;
            string error;
            // User and password travel together in one object array and default to admin/admin; a
            // nonzero result means the login was refused, with the reason in error.
            if (server.ProgramLogin(new object[] { args.Length > 1 ? args[1] : "admin", args.Length > 2 ? args[2] : "admin" }, out login, out error) != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }
            // The server answers a successful login with an array whose only element is the user
            // name.
            Console.WriteLine("Logged in as " + ((object[])login)[0]);

            object rows;
            // EjecutarSQL takes the SQL text as the first element and the values for its ?
            // placeholders after it, bound in order.
            server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo INTEGER, nombre TEXT)" }, out rows, out error);
            server.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (?, ?)", 1, "Ana" }, out rows, out error);
            int errorCount;
            object ownerData = null;
            // Each inner array is one row for the table named by the provider, so Luis and Marta
            // become rows 2 and 3; a row the server cannot insert is counted in errorCount.
            server.AS_ApplyUpdates("clientes", new object[] { new object[] { 2, "Luis" }, new object[] { 3, "Marta" } }, -1, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: {0} errors", errorCount);

            int recsOut;
            object parameters = DBNull.Value;
            // Count -1 asks for every row, and an empty CommandText makes the server read the
            // whole table named by the provider; each element of the result is one row as an
            // object[].
            object[] records = (object[])server.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: {0} rows", recsOut);
            foreach (object[] record in records)
            {
                Console.WriteLine("  " + string.Join(", ", record));
            }

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: 01");
            server.Dispose();
            return 0;
        }
    }
}
