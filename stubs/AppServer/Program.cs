// Stand-in for the remote application server, which can't be had. It serves IKNmCobonWCF over
// net.tcp from a SQLite file. Mono's WCF ignores ServiceKnownType, so the host serves one untyped
// operation that reads and writes each operation's parts itself and calls Service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmCobonBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceContract(Namespace = Program.Namespace, SessionMode = SessionMode.Required)]
    public interface IMessageDispatcher
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Dispatch(Message request);
    }

    public static class Program
    {
        public const string Namespace = "http://kactus";
        static string database;

        /// <summary>Usage: AppServer.exe PORT DATABASE USER:PASSWORD</summary>
        public static void Main(string[] args)
        {
            database = args[1];
            string[] user = args[2].Split(new[] { ':' }, 2);

            Execute("CREATE TABLE IF NOT EXISTS USERS (USERNAME TEXT PRIMARY KEY, PASSWORD TEXT)");
            Execute("CREATE TABLE IF NOT EXISTS SALIDAS (PROGRAMA TEXT, USUARIO TEXT, EMPRESA TEXT, FECHA TEXT)");
            Execute("CREATE TABLE IF NOT EXISTS PROGRAMAS (PROGRAMA TEXT PRIMARY KEY, PATH TEXT)");
            Execute("CREATE TABLE IF NOT EXISTS RMT (NUMERO INTEGER PRIMARY KEY, DATOS TEXT, EMPRESA TEXT)");
            Execute("INSERT OR REPLACE INTO USERS (USERNAME, PASSWORD) VALUES (?, ?)", user[0], user[1]);

            string address = "net.tcp://localhost:" + args[0] + "/IKNmCobonWCF";
            ServiceHost host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IMessageDispatcher), new NetTcpBinding(SecurityMode.None), address);
            host.Open();

            Console.WriteLine("AppServer listening on " + address);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }

        public static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + database);
            connection.Open();
            return connection;
        }

        /// <summary>A command with the values bound in order to its ? placeholders.</summary>
        public static SqliteCommand Command(SqliteConnection connection, string sql, IEnumerable<object> values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            foreach (object value in values)
                command.Parameters.Add(new SqliteParameter { Value = value });
            return command;
        }

        public static int Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = Open())
                return Command(connection, sql, values).ExecuteNonQuery();
        }

        /// <summary>
        /// The packet: the column names as an object[], then one object[] per row, at most max rows
        /// when max is not negative.
        /// </summary>
        public static object[] Query(string sql, IEnumerable<object> values, int max = -1)
        {
            using (SqliteConnection connection = Open())
            using (SqliteDataReader reader = Command(connection, sql, values).ExecuteReader())
            {
                List<object> packet = new List<object>();
                packet.Add(Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray());
                while ((max < 0 || packet.Count <= max) && reader.Read())
                    packet.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
                return packet.ToArray();
            }
        }

        public static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new[] { typeof(object[]) });
        }
    }

    /// <summary>Writes an operation's reply: its result, then each out or ref parameter.</summary>
    class Reply : BodyWriter
    {
        readonly MethodInfo method;
        readonly object result;
        readonly object[] args;

        public Reply(MethodInfo method, object result, object[] args) : base(true)
        {
            this.method = method;
            this.result = result;
            this.args = args;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            writer.WriteStartElement(method.Name + "Response", Program.Namespace);
            if (method.ReturnType != typeof(void))
                Program.Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType.IsByRef)
                    Program.Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(writer, args[i]);
            writer.WriteEndElement();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public partial class Service : IMessageDispatcher
    {
        /// <summary>Calls the operation named by the action; an exception goes back as a SOAP fault.</summary>
        public Message Dispatch(Message request)
        {
            string action = request.Headers.Action;
            try
            {
                MethodInfo method = typeof(IKNmCobonWCF).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];

                XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                reader.ReadStartElement(method.Name, Program.Namespace);
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    int i = Array.FindIndex(parameters, p => p.Name == reader.LocalName);
                    args[i] = Program.Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(reader);
                }

                if (user == null && method.Name != "ProgramLogin")
                    throw new InvalidOperationException("Sesion no iniciada");
                object result = method.Invoke(this, args);
                return Message.CreateMessage(request.Version, action + "Response", new Reply(method, result, args));
            }
            catch (Exception ex)
            {
                string reason = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                MessageFault fault = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("Fault", Program.Namespace), reason);
                return Message.CreateMessage(request.Version, fault, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }
    }
}
