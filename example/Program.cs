// The reporting application's part: creates KAcRepor, connects and logs in, then makes a few calls.
// Usage: dotnet run --project example -- SERVER SERVICE USER PASSWORD
using System;
using KAcReporBD;

/// <summary>
/// A single KAcRepor object sits behind both interfaces. Calls through app and through midas all
/// act on the one instance that Set_Appserver and ProgramLogin set up.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        KAcRepor repor = new KAcRepor();
        IKAcRepor app = repor;
        Midas.IAppServer midas = repor;

        // Fewer than four arguments throw IndexOutOfRangeException here or at the login.
        app.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int login = app.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut) + " " + error);
        // The tests show that an unreachable server also returns 0, with the connection error put
        // in error, so both checks are needed.
        if (login == 0 && error == "")
        {
            int recsOut, errorCount;
            object param = 5, ownerData = "";
            object records = midas.AS_GetRecords("Employees", -1, out recsOut, 0, "SELECT * FROM EMPLOYEES WHERE ID = :ID", ref param, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + records + " (" + recsOut + " params)");
            // AS_GetRecords took ownerData by ref, so it is reset before it is passed on again.
            ownerData = "";
            object applied = midas.AS_ApplyUpdates("Employees", "delta", 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "Null" : applied) + ", " + errorCount + " errors, owner data " + ownerData);
            int sql = app.EjecutarSQL(new object[] { "UPDATE EMPLOYEES SET ACTIVE = 1" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + Show(dataOut) + " " + error);
            int generic = app.Generic(new object[] { "report", 1 }, out dataOut);
            Console.WriteLine("Generic: " + generic + " " + Show(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + app.BuscarFechaServidor());
        }
        repor.Dispose();
    }

    static string Show(object value)
    {
        // Arrays are joined as {a, b}, because Convert.ToString of an array gives only its type
        // name. A null value prints as an empty string.
        return value is object[] ? "{" + string.Join(", ", (object[])value) + "}" : Convert.ToString(value);
    }
}
