// Plays the desktop host, which would create KNmRPrsABD.KNmRPrsA by its ProgId: connects, logs in
// and makes a few calls. Arguments: host:port, service name, user, password.
using System;
using KNmRPrsABD;

class Program
{
    static void Main(string[] args)
    {
        KNmRPrsA gateway = new KNmRPrsA();
        gateway.Set_Appserver(args[0], args[1]);
        // A timed-out login also returns 0, with its text in loginError.
        int login = gateway.ProgramLogin(new object[] { args[2], args[3] }, out object loginOut, out string loginError);
        Console.WriteLine("ProgramLogin: " + login + " " + Show(loginOut) + " " + loginError);
        if (login == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + gateway.BuscarFechaServidor());
            gateway.AsignaEmpresa(new object[] { "EMPRESA01" });
            int sql = gateway.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out object sqlOut, out string sqlError);
            Console.WriteLine("EjecutarSQL: " + sql + " " + Show(sqlOut) + " " + sqlError);
            object ownerData = null;
            // Params goes by ref; DBNull.Value comes back through it as an empty string.
            object parameters = DBNull.Value;
            gateway.AS_ApplyUpdates("dspEmpleados", new object[] { "1001", "Ana" }, 0, out int errorCount, ref ownerData);
            object records = gateway.AS_GetRecords("dspEmpleados", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));
        }
        gateway.Dispose();
    }

    static string Show(object value)
    {
        // Outputs arrive as object arrays; Convert.ToString gives an empty string for null.
        return value is object[] values ? "{ " + string.Join(", ", values) + " }" : Convert.ToString(value);
    }
}
