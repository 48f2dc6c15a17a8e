// Stand-in for the remote application server: the operations of IKNmCobonWCF, each computed from
// the caller's input and the SQLite file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KNmCobonBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    public partial class Service : IKNmCobonWCF
    {
        /// <summary>A run of statements started by Procesar; its number is its place here plus one.</summary>
        class Proceso
        {
            public int Done, Total;
            public string Error = "";
        }

        static readonly List<Proceso> procesos = new List<Proceso>();

        string user;
        object company;

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static object[] Columns(string provider)
        {
            return (object[])Program.Query("SELECT * FROM " + Quote(provider) + " LIMIT 0", new object[0])[0];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Program.Query("SELECT USERNAME FROM USERS WHERE USERNAME = ? AND PASSWORD = ?", pDataIN.Take(2)).Length > 1)
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Program.Query((string)pDataIN[0], pDataIN.Skip(1));
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Program.Query((string)pDataIN[0], pDataIN.Skip(1));
            return pDataOUT.Length - 1;
        }

        public object AS_GetProviderNames()
        {
            object[] packet = Program.Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]);
            return string.Join(",", packet.Skip(1).Select(row => ((object[])row)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText;
            object[] packet = Program.Query(sql, Params.Take(sql.Count(c => c == '?')), Count);
            RecsOut = packet.Length - 1;
            return packet;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string sql = "SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)Columns(ProviderName)[0]) + " = ?";
            object[] packet = Program.Query(sql, new[] { Row }, 1);
            return packet.Length > 1 ? packet[1] : null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string sql = "SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)Columns(ProviderName)[0])
                + " IN (" + string.Join(", ", Data.Select(value => "?")) + ")";
            return Program.Query(sql, Data);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errors = new List<object>();
            ErrorCount = 0;
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                    break;
                try
                {
                    Program.Execute("INSERT OR REPLACE INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    errors.Add(ex.Message);
                }
            }
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Program.Execute(CommandText, Params as object[] ?? new[] { Params });
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Program.Execute("INSERT INTO SALIDAS (PROGRAMA, USUARIO, EMPRESA, FECHA) VALUES (?, ?, ?, ?)", pStCodProg, user, company, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa =>
            {
                object[] packet = Program.Query("SELECT PATH FROM PROGRAMAS WHERE PROGRAMA = ?", new[] { programa }, 1);
                if (packet.Length == 1)
                    return "";
                return (object)(((object[])packet[1])[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams));
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            using (SqliteConnection connection = Program.Open())
            {
                Program.Command(connection, "INSERT INTO RMT (DATOS, EMPRESA) VALUES (?, ?)", new[] { string.Join("|", pDataIN), company }).ExecuteNonQuery();
                return Convert.ToInt32(Program.Command(connection, "SELECT last_insert_rowid()", new object[0]).ExecuteScalar());
            }
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Proceso proceso = new Proceso { Total = pDataIn.Length };
            int number;
            lock (procesos)
            {
                procesos.Add(proceso);
                number = procesos.Count;
            }
            new Thread(() =>
            {
                foreach (object sql in pDataIn)
                {
                    try
                    {
                        Program.Execute((string)sql);
                    }
                    catch (SqliteException ex)
                    {
                        lock (procesos)
                            proceso.Error = ex.Message;
                        return;
                    }
                    lock (procesos)
                        proceso.Done++;
                }
            }) { IsBackground = true }.Start();

            pDataOut = new object[] { number };
            pStError = "";
            return number;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            int number = Convert.ToInt32(pDataIn[0]);
            lock (procesos)
            {
                if (number < 1 || number > procesos.Count)
                {
                    pDataOut = null;
                    pStError = "Proceso " + number + " desconocido";
                    return -1;
                }
                Proceso proceso = procesos[number - 1];
                pDataOut = new object[] { proceso.Done, proceso.Total };
                pStError = proceso.Error;
                return proceso.Total == 0 ? 100 : proceso.Done * 100 / proceso.Total;
            }
        }
    }
}
