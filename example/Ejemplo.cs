// Does a COM client's part: creates KBiAcarg, connects to the server (the stand-in of
// stubs/KBiAcargServer by default) and runs each job once.
using System;
using KBiAcargBD;

public static class Ejemplo
{
    static string Mostrar(object valor)
    {
        // Shows nested object arrays as braces, calling itself on each element. For example, {
        // "ana", { 1 } } prints as "{ ana, { 1 } }". Any other value goes through
        // Convert.ToString, so null prints as an empty string.
        return valor is object[] ? "{ " + string.Join(", ", Array.ConvertAll((object[])valor, Mostrar)) + " }" : Convert.ToString(valor);
    }

    public static void Main(string[] args)
    {
        KBiAcarg kbi = new KBiAcarg();
        kbi.Set_Appserver(args.Length > 0 ? args[0] : "localhost:8731", args.Length > 1 ? args[1] : "KBiAcarg");
        object salida;
        string error;

        int resultado = kbi.ProgramLogin(new object[] { "", "clave" }, out salida, out error);
        Console.WriteLine("ProgramLogin sin usuario: {0} {1}", resultado, error);
        resultado = kbi.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error);
        Console.WriteLine("ProgramLogin: {0} {1}", resultado, Mostrar(salida));

        kbi.AsignaEmpresa(new object[] { "EMP01" });
        Console.WriteLine("AsignaEmpresa: EMP01");
        kbi.ActualizarSalidas("NM001");
        Console.WriteLine("ActualizarSalidas: NM001");
        resultado = kbi.Generic(new object[] { "consulta", 7 }, out salida);
        Console.WriteLine("Generic: {0} {1}", resultado, Mostrar(salida));
        Console.WriteLine("BuscarFechaServidor: {0}", kbi.BuscarFechaServidor());
        kbi.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-v", "ADM", "ana", out salida);
        Console.WriteLine("BuscarPathProgramaArreglo: {0}", Mostrar(salida));
        Console.WriteLine("GenerarRMT: {0}", kbi.GenerarRMT(new object[] { "2026", "12", "" }));
        resultado = kbi.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error);
        Console.WriteLine("EjecutarSQL: {0} {1}", resultado, Mostrar(salida));

        int errores;
        object owner = null;
        // owner starts as null and is passed by ref to each AS_ call below, so each call sees what
        // the previous one left in it.
        Console.WriteLine("AS_ApplyUpdates: {0}", Mostrar(kbi.AS_ApplyUpdates("dspEmpleados", new object[] { "ana", "luis" }, -1, out errores, ref owner)));
        object parametros = "EMP01";
        Console.WriteLine("AS_GetRecords: {0} {1}", Mostrar(kbi.AS_GetRecords("dspEmpleados", -1, out resultado, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref owner)), resultado);
        // owner now holds the command text that AS_GetRecords stored, and the result is the
        // parameters stored with it.
        Console.WriteLine("AS_GetParams: {0} {1}", Mostrar(kbi.AS_GetParams("dspEmpleados", ref owner)), owner);
        Console.WriteLine("AS_DataRequest: {0}", Mostrar(kbi.AS_DataRequest("dspEmpleados", new object[] { "a", 1 })));
        Console.WriteLine("AS_RowRequest: {0}", Mostrar(kbi.AS_RowRequest("dspEmpleados", new object[] { "ana" }, 2, ref owner)));
        parametros = new object[] { 5 };
        kbi.AS_Execute("dspEmpleados", "DELETE FROM EMPLEADOS WHERE ID = ?", ref parametros, ref owner);
        Console.WriteLine("AS_Execute: {0}", owner);
        Console.WriteLine("AS_GetProviderNames: {0}", kbi.AS_GetProviderNames());
        // Dispose comes last because it closes the channel that every call above uses.
        kbi.Dispose();
    }
}
