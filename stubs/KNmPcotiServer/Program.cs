// Plain stand-in for the back end's app server, which is not rebuilt here. It hosts the project's
// own contract so that the library's code can run, prints one line per call with what arrived and
// answers each call from that call's own inputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPcotiBD.ServiceReference;

namespace KNmPcotiServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPcotiService : IKNmPcotiWCF
    {
        private string user;
        private readonly List<string> providers = new List<string>();

        static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("Servidor en el puerto " + args[0]);
            // Runs in the background until it is killed, so it does not wait on stdin.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the host at the address that ServiceWrapper builds from ("localhost", port).
        /// </summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KNmPcotiService));
            host.AddServiceEndpoint(typeof(IKNmPcotiWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmPcotiWCF");
            host.Open();
            return host;
        }

        // Prints what arrived, and refuses every call but the login in a session with no user.
        private void Log(string operation, params object[] values)
        {
            Console.WriteLine(operation + ": " + string.Join(" | ", values.Select(Text)));
            if (operation != "ProgramLogin" && user == null)
                throw new FaultException("Sesión no iniciada");
        }

        // Arrays go back joined with ",": Mono can't send an object[] where the contract says object.
        private static string Text(object value)
        {
            var array = value as object[];
            return array != null ? string.Join(",", array.Select(Text)) : Convert.ToString(value);
        }

        private string Provider(string name)
        {
            if (!providers.Contains(name))
                providers.Add(name);
            return name;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            var name = pDataIN != null && pDataIN.Length > 0 ? Text(pDataIN[0]) : "";
            pDataOUT = new object[0];
            if (name == "")
            {
                pStError = "Usuario requerido";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Provider(ProviderName);
            OwnerData = Text(OwnerData);
            // All went in: no errors and no result.
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            OwnerData = Text(OwnerData);
            RecsOut = Params.Length;
            return Provider(ProviderName) + "|" + CommandText + "|" + Text(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Provider(ProviderName) + "|" + Text(Data);
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            OwnerData = Text(OwnerData);
            return Provider(ProviderName) + "|" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            OwnerData = Text(OwnerData);
            return Provider(ProviderName) + "|" + Text(Row) + "|" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = Text(OwnerData);
            Params = Provider(ProviderName) + "|" + CommandText + "|" + Text(Params);
        }
    }
}
