// Stand-in for the application server (a server that can't be had): hosts IPmsServiceWcf over
// net.tcp, one instance per session, and hands its data work to an in-memory SQLite database,
// one per host. A plain sign-in: any user with a password logs in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using Mono.Data.Sqlite;
using PmsBridge.ServiceReference;

namespace PmsServer
{
    public class PmsHost : ServiceHost
    {
        public readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");

        PmsHost() : base(typeof(PmsService))
        {
            Closed += (s, e) => Db.Dispose();
        }

        /// <summary>Opens the host on net.tcp://{address}/{service}, address being host:port.</summary>
        public static ServiceHost Open(string address, string service)
        {
            var host = new PmsHost();
            host.Db.Open();
            PmsService.Execute(host.Db, "create table salidas (codigo, fecha); create table rmt (id integer primary key, datos);" +
                " create table programas (codigo, ruta)");
            var endpoint = host.AddServiceEndpoint(typeof(IPmsServiceWcf), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + address + "/" + service);
            OperationKnownTypes.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "localhost:8523", service = args.Length > 1 ? args[1] : "KNmPmsuiWCF";
            var host = Open(address, service);
            Console.WriteLine("Listening on net.tcp://" + address + "/" + service + "; Enter stops it.");
            Console.ReadLine();
            host.Close();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class PmsService : IPmsServiceWcf
    {
        string user, company;

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("Not logged in: call ProgramLogin first.");
        }

        SqliteConnection Db
        {
            get
            {
                CheckLogin();
                return ((PmsHost)OperationContext.Current.Host).Db;
            }
        }

        static SqliteCommand Command(SqliteConnection db, string sql, object[] values)
        {
            var command = new SqliteCommand(sql, db);
            foreach (var value in values ?? new object[0])
                command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
            return command;
        }

        public static int Execute(SqliteConnection db, string sql, params object[] values)
        {
            lock (db)
                using (var command = Command(db, sql, values))
                    return command.ExecuteNonQuery();
        }

        static object[] Query(SqliteConnection db, string sql, params object[] values)
        {
            var rows = new List<object>();
            lock (db)
                using (var command = Command(db, sql, values))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
            return rows.ToArray();
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        object[] Columns(string provider)
        {
            lock (Db)
                using (var command = Command(Db, "select * from " + Quote(provider) + " limit 0", null))
                using (var reader = command.ExecuteReader())
                    return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
        }

        object[] RowsWithKey(string provider, object key)
        {
            return Query(Db, "select * from " + Quote(provider) + " where " + Quote((string)Columns(provider)[0]) + " = ?", key);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "User and password are required.";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0] as string;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Query(Db, (string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Execute(Db, "insert into salidas (codigo, fecha) values (?, ?)", pStCodProg, DateTime.Now);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            lock (Db)
            {
                Execute(Db, "insert into rmt (datos) values (?)", string.Join("|", pDataIN));
                return Convert.ToInt32(((object[])Query(Db, "select last_insert_rowid()")[0])[0]);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(program => Query(Db, "select ruta from programas where codigo = ?", program)
                .Select(row => ((object[])row)[0] + " " + pStParams).FirstOrDefault() ?? (object)"").ToArray();
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query(Db, "select name from sqlite_master where type = 'table' order by name").Select(row => ((object[])row)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = !string.IsNullOrEmpty(CommandText) ? Query(Db, CommandText, Params) : Query(Db, "select * from " + Quote(ProviderName));
            if (Count >= 0)
                rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var failures = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && failures.Count > MaxErrors)
                    break;
                try
                {
                    Execute(Db, "insert into " + Quote(ProviderName) + " values (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException ex)
                {
                    failures.Add(ex.Message);
                }
            }
            ErrorCount = failures.Count;
            return failures.Count == 0 ? null : failures.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return RowsWithKey(ProviderName, Data[0]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return RowsWithKey(ProviderName, Row).FirstOrDefault();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columns(ProviderName);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Execute(Db, CommandText, Params as object[] ?? new[] { Params });
        }
    }
}
