// Stand-in for the remote application server: the IBridgeService operations of one session,
// computed from what the client sends. Providers' rows live in memory for all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AppServerBridge.ServiceReference;

namespace BridgeServer
{
    public class BridgeService : IBridgeService
    {
        static readonly Dictionary<string, List<object>> Rows = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        readonly string user, password;
        string loggedUser, company;

        public BridgeService(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        /// <summary>Prints the call and refuses it when the session has not logged in.</summary>
        public void Enter(string operation)
        {
            Console.WriteLine($"{operation} {loggedUser}");
            if (operation != nameof(ProgramLogin) && loggedUser == null)
            {
                throw new FaultException("No session is open: log in first");
            }
        }

        static List<object> RowsOf(string providerName)
        {
            if (!Rows.TryGetValue(providerName ?? "", out var rows))
            {
                throw new FaultException($"Unknown provider {providerName}");
            }
            return rows;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN is [string u, string p] && u == user && p == password)
            {
                loggedUser = u;
                pDataOUT = new object[] { u };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "User or password refused";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Rows)
            {
                if (!Rows.TryGetValue(ProviderName, out var rows))
                {
                    Rows[ProviderName] = rows = new List<object>();
                }
                rows.AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Rows)
            {
                var rows = RowsOf(ProviderName);
                var result = (Count == -1 ? rows : rows.Take(Count)).ToArray();
                RecsOut = result.Length;
                return result;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data) => Data;

        public object AS_GetProviderNames()
        {
            lock (Rows) return string.Join(",", Rows.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Rows) return Params.GetValueOrDefault(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Rows) return RowsOf(ProviderName).Where(r => Equals(((object[])r)[0], Row)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Rows) BridgeService.Params[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void ActualizarSalidas(string pStCodProg) => Console.WriteLine($"  exit of {pStCodProg}");

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)$"{code}.exe").ToArray();
        }

        public int GenerarRMT(object[] pDataIN) => pDataIN.Length;

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0]?.ToString();
            Console.WriteLine($"  company {company}");
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
