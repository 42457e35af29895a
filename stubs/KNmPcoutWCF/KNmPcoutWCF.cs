// Stand-in for the application server, a whole server program that can't be had here. It hosts
// IKNmPcoutWCF over net.tcp and answers every call from what it was sent: a login with a user
// opens the session, other calls before it fail, an empty provider name or program code is a fault.
// It runs until it is stopped: KNmPcoutWCF.exe [address, default net.tcp://localhost:8731/KNmPcoutWCF]
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPcoutBD.ServiceReference;


namespace KNmPcoutWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPcoutWCF : IKNmPcoutWCF
    {
        private bool loggedIn;
        private readonly List<string> providers = new List<string>();

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "net.tcp://localhost:8731/KNmPcoutWCF";
            Open(address);
            Console.WriteLine("KNmPcoutWCF stand-in listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens a host of this service on the given address and returns it.
        /// </summary>
        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(typeof(KNmPcoutWCF));
            host.AddServiceEndpoint(typeof(IKNmPcoutWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        private void CheckLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("No login in this session");
            }
        }

        private void CheckProvider(string ProviderName)
        {
            CheckLogin();
            if (String.IsNullOrEmpty(ProviderName))
            {
                throw new FaultException("The provider name is empty");
            }
            if (!providers.Contains(ProviderName))
            {
                providers.Add(ProviderName);
            }
        }

        private static string Text(object[] items)
        {
            return items.Length + ":" + String.Join(",", items);
        }

        /// <summary>
        /// Gives back the input behind the name of the operation, and returns how many items came.
        /// </summary>
        private int Answer(string operation, object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = new object[] { operation }.Concat(pDataIN).ToArray();
            pStError = "";
            return pDataIN.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            if (pDataIN == null || pDataIN.Length == 0 || String.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "The user is missing";
                return 1;
            }
            loggedIn = true;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            RecsOut = Params.Length;
            return CommandText + " " + Text(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckProvider(ProviderName);
            return Text(Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return String.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            return Row + " " + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            Params = CommandText + " " + Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            string pStError;
            return Answer("Generic", pDataIN, out pDataOUT, out pStError);
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            if (String.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("The program code is empty");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { Text(pArrPrograma), pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Answer("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Answer("procesar", pDataIn, out pDataOut, out pStError);
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Answer("progreso", pDataIn, out pDataOut, out pStError);
        }
    }
}
