// Stand-in for the back-end application server that serves IKBiAcargWCF. It is not the real
// server: it keeps a little state per session and computes each answer from the call's input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KBiAcargBD.ServiceReference;

namespace KBiAcargServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKBiAcarg : IKBiAcargWCF
    {
        /// <summary>
        /// Carpeta de programas con la que se arman las rutas de BuscarPathProgramaArreglo.
        /// </summary>
        public static string CarpetaProgramas = "programas";

        private string usuario;
        private string empresa = "";
        private string programa = "";
        /// <summary>
        /// Datos de cada proveedor por nombre: Delta, CommandText y Params.
        /// </summary>
        private readonly Dictionary<string, object[]> proveedores = new Dictionary<string, object[]>();

        private static string Texto(object[] datos, int indice)
        {
            return datos != null && datos.Length > indice ? Convert.ToString(datos[indice]) : "";
        }

        /// <summary>
        /// Prints the call and refuses it when the session has no accepted login.
        /// </summary>
        private void Atender(string operacion)
        {
            Console.WriteLine("{0} {1}", operacion, usuario);
            if (usuario == null)
            {
                throw new FaultException(operacion + ": debe iniciar sesión primero");
            }
        }

        private object[] Proveedor(string nombre)
        {
            object[] datos;
            if (!proveedores.TryGetValue(nombre, out datos))
            {
                datos = new object[] { null, "", new object[0] };
                proveedores[nombre] = datos;
            }
            return datos;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioPedido = Texto(pDataIN, 0);
            Console.WriteLine("ProgramLogin {0}", usuarioPedido);
            if (usuarioPedido == "" || Texto(pDataIN, 1) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = usuarioPedido;
            pDataOUT = new object[] { "Bienvenido " + usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Atender("Generic");
            pDataOUT = new object[] { usuario, empresa, programa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Console.WriteLine("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Atender("ActualizarSalidas");
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("ActualizarSalidas: falta el código del programa");
            }
            programa = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Atender("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(codigo => (object)(CarpetaProgramas + "/" + pStTipUsua + "/" + codigo + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Atender("GenerarRMT");
            return pDataIN.Count(dato => Convert.ToString(dato) != "");
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Atender("AsignaEmpresa");
            if (Texto(pDataIN, 0) == "")
            {
                throw new FaultException("AsignaEmpresa: falta la empresa");
            }
            empresa = Texto(pDataIN, 0);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("EjecutarSQL");
            if (Texto(pDataIN, 0) == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = new object[] { usuario, empresa, Texto(pDataIN, 0) };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Atender("AS_ApplyUpdates");
            Proveedor(ProviderName)[0] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Atender("AS_GetRecords");
            object[] datos = Proveedor(ProviderName);
            datos[1] = CommandText;
            datos[2] = Params;
            RecsOut = datos[0] is object[] ? ((object[])datos[0]).Length : 0;
            return datos[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Atender("AS_DataRequest");
            return ProviderName + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Atender("AS_GetProviderNames");
            return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Atender("AS_GetParams");
            object[] datos = Proveedor(ProviderName);
            OwnerData = datos[1];
            return datos[2];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Atender("AS_RowRequest");
            return new object[] { RequestType, Row };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Atender("AS_Execute");
            Proveedor(ProviderName)[1] = CommandText;
            OwnerData = CommandText;
        }
    }

    public static class Programa
    {
        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8731;
            string modulo = args.Length > 1 ? args[1] : "KBiAcarg";
            ServiceHost host = new ServiceHost(typeof(ServicioKBiAcarg));
            KnownTypesSerializerBehavior.ApplyTo(host.AddServiceEndpoint(typeof(IKBiAcargWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/" + modulo));
            host.Open();
            Console.WriteLine("Servidor en net.tcp://localhost:{0}/{1}; Enter para terminar", puerto, modulo);
            Console.ReadLine();
            host.Close();
        }
    }
}
