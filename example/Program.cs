/*
 * Runs one client session from the console: it sets the server, logs in, reads records from a
 * provider and runs an UPDATE, printing each result. The using block disposes the client after the
 * last call.
 */
using System;
using KNmPcoutBD;


namespace Example
{
    /// <summary>
    /// Does the desktop client's part: connects, logs in, asks a provider for records, runs SQL.
    /// Arguments: the application server's base address and the service's name.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (KNmPcout client = new KNmPcout())
            {
                client.Set_Appserver(args.Length > 0 ? args[0] : "net.tcp://localhost:8731/", args.Length > 1 ? args[1] : "KNmPcoutWCF");

                object dataOut;
                string error;
                int login = client.ProgramLogin(new object[] { "ADMIN", "secret" }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + String.Join(",", (object[])dataOut) + " " + error);

                int recsOut;
                object parameters = 42;
                object ownerData = "";
                // parameters and ownerData go by ref, so they must be variables; 42 fills the one
                // ? in the query.
                object records = client.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "SELECT * FROM EMPLEADOS WHERE COD_EMPL = ?", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + records + ", RecsOut " + recsOut);

                int result = client.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 1 WHERE COD_EMPL = ?", 42 }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + " " + String.Join(",", (object[])dataOut) + " " + error);
            }
        }
    }
}
