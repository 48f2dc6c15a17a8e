/*
 * Drives each KNmCobon call against one shared server and checks the results by reading rows back
 * with EjecutarSQL. xUnit builds a new instance for each test, so each test logs in its own
 * KNmCobon, but all tests share the fixture's database. Tests that create tables use distinct
 * names, since CREATE TABLE without IF NOT EXISTS fails on a table that already exists and Rows
 * then fails the test.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using KNmCobonBD;
using Xunit;

namespace KNmCobonBD.Tests
{
    /// <summary>Each job of KNmCobon, driven as a COM caller drives it, against the stand-in server.</summary>
    public class KNmCobonTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture server;
        readonly KNmCobon cobon;

        public KNmCobonTests(AppServerFixture server)
        {
            this.server = server;
            cobon = server.Login();
        }

        /// <summary>
        /// Fails the test unless EjecutarSQL returns 0.
        /// </summary>
        object[] Rows(string sql)
        {
            Assert.Equal(0, cobon.EjecutarSQL(new object[] { sql }, out object rows, out string error));
            return (object[])rows;
        }

        /// <summary>A provider table holding two rows written through AS_ApplyUpdates.</summary>
        void Provider(string name)
        {
            Rows("CREATE TABLE " + name + " (ID INTEGER PRIMARY KEY, NOMBRE TEXT)");
            object owner = null;
            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // The test expects DBNull.Value, not null, when every row is written.
            Assert.Same(DBNull.Value, cobon.AS_ApplyUpdates(name, delta, -1, out int errors, ref owner));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void ProgramLogin_AcceptsTheRightPairOnly()
        {
            KNmCobon other = new KNmCobon();
            other.Set_Appserver("localhost", server.Port);
            // This is a separate, fresh instance, so the wrong password is tried before any
            // successful login on it.
            Assert.Equal(1, other.ProgramLogin(new object[] { "ana", "mala" }, out _, out string error));
            Assert.NotEmpty(error);
            Assert.Equal(0, other.ProgramLogin(new object[] { "ana", "secreta" }, out object data, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data);
        }

        [Fact]
        public void ProviderReads_ReturnTheRowsWritten()
        {
            Provider("LECTURA");
            object owner = null;

            object parameters = DBNull.Value;
            // Count -1 asks for all rows, and a null CommandText reads the whole table. Params is
            // expected back as an empty string.
            object[] packet = (object[])cobon.AS_GetRecords("LECTURA", -1, out int count, 0, null, ref parameters, ref owner);
            Assert.Equal(2, count);
            // Integer columns come back as long, so the expected row uses 1L; an int 1 would not
            // compare equal.
            Assert.Equal(new object[] { 1L, "Ana" }, (object[])packet[1]);
            Assert.Equal("", parameters);

            // A single value, not an array, is passed as Params, and it binds to the one ? in the
            // command text.
            parameters = 2;
            packet = (object[])cobon.AS_GetRecords("LECTURA", -1, out count, 0, "SELECT NOMBRE FROM LECTURA WHERE ID = ?", ref parameters, ref owner);
            Assert.Equal(new object[] { "Luis" }, (object[])packet[1]);
            Assert.Equal("", parameters);

            Assert.Contains("LECTURA", ((string)cobon.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "ID", "NOMBRE" }, (object[])cobon.AS_GetParams("LECTURA", ref owner));
            // Key 2 gives the row whose first column is 2.
            Assert.Equal(new object[] { 2L, "Luis" }, (object[])cobon.AS_RowRequest("LECTURA", 2, 0, ref owner));
            packet = (object[])cobon.AS_DataRequest("LECTURA", new object[] { 1 });
            // Two entries: the column names and the one matching row.
            Assert.Equal(2, packet.Length);
            Assert.Equal(new object[] { 1L, "Ana" }, (object[])packet[1]);
        }

        [Fact]
        public void AS_Execute_ChangesWhatIsReadNext()
        {
            Provider("ESCRITURA");
            object owner = null;
            object parameters = new object[] { "Eva", 1 };
            cobon.AS_Execute("ESCRITURA", "UPDATE ESCRITURA SET NOMBRE = ? WHERE ID = ?", ref parameters, ref owner);

            parameters = DBNull.Value;
            // Count 1 caps the read at one row, so count is 1 though the table holds two.
            object[] packet = (object[])cobon.AS_GetRecords("ESCRITURA", 1, out int count, 0, "", ref parameters, ref owner);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { 1L, "Eva" }, (object[])packet[1]);
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsOrTheError_AndGenericTakesDBNull()
        {
            object[] rows = Rows("SELECT 1 + 1 AS DOS");
            Assert.Equal(new object[] { "DOS" }, (object[])rows[0]);
            Assert.Equal(new object[] { 2L }, (object[])rows[1]);

            Assert.Equal(1, cobon.EjecutarSQL(new object[] { "SELECT FROM" }, out object data, out string error));
            Assert.Contains("syntax error", error);

            // DBNull goes to the server as one empty statement, which it refuses.
            COMException fault = Assert.Throws<COMException>(() => cobon.Generic(DBNull.Value, out _));
            Assert.Equal("Empty SQL statement", fault.Message);
        }

        [Fact]
        public void BuscarFechaServidor_IsTheServersTime()
        {
            // One minute either side allows for the time the call takes.
            Assert.InRange(cobon.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_MarksSalidasAndRMT()
        {
            // AsignaEmpresa must come first, because the company it sets goes into the SALIDAS and
            // RMT rows written next, along with the logged-in user.
            cobon.AsignaEmpresa(new object[] { "EMP01" });
            cobon.ActualizarSalidas("NOM001");
            int number = cobon.GenerarRMT(new object[] { "A", 7 });

            object[] rows = Rows("SELECT USUARIO, EMPRESA FROM SALIDAS WHERE PROGRAMA = 'NOM001'");
            Assert.Equal(new object[] { "ana", "EMP01" }, (object[])rows[1]);
            // GenerarRMT returns the new row's NUMERO. Its values are stored joined with '|', so
            // "A" and 7 give "A|7".
            rows = Rows("SELECT DATOS, EMPRESA FROM RMT WHERE NUMERO = " + number);
            Assert.Equal(new object[] { "A|7", "EMP01" }, (object[])rows[1]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesEachProgramsPath()
        {
            Rows("INSERT INTO PROGRAMAS (PROGRAMA, PATH) VALUES ('NOM002', '/bin/nom002')");
            // A program with no PROGRAMAS row gives an empty string. A found path gets the
            // parameters appended after a space.
            cobon.BuscarPathProgramaArreglo(new object[] { "NOM002", "NADA" }, "-x", "U", "ana", out object paths);
            Assert.Equal(new object[] { "/bin/nom002 -x", "" }, (object[])paths);
        }

        [Fact]
        public void Procesar_RunsUntilProgresoReaches100()
        {
            Rows("CREATE TABLE PROCESO (N INTEGER)");
            int number = cobon.Procesar(new object[] { "INSERT INTO PROCESO VALUES (1)", "INSERT INTO PROCESO VALUES (2)" }, out object data, out string error);
            Assert.Equal(new object[] { number }, (object[])data);

            int percent = 0;
            // Procesar runs its statements in the background, so this polls Progreso up to 100
            // times, 50 ms apart, until it reports 100 percent.
            for (int i = 0; i < 100 && percent < 100; i++, Thread.Sleep(50))
                percent = cobon.Progreso(new object[] { number }, out data, out error);
            Assert.Equal(100, percent);
            // Data holds the done and total statement counts, both 2 here.
            Assert.Equal(new object[] { 2, 2 }, (object[])data);
            // Three entries: the column names and the two inserted rows.
            Assert.Equal(3, Rows("SELECT N FROM PROCESO").Length);
        }
    }
}
