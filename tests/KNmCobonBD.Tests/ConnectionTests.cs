/*
 * Checks how KNmCobon behaves when the server restarts under it, when it is used before it is
 * pointed at a server or logged in, and when nothing answers on the port. The restart test depends
 * on the fixture restarting on the same port and database, so the user row is still there when
 * KNmCobon logs in again.
 */
using System;
using System.Runtime.InteropServices;
using KNmCobonBD;
using Xunit;

namespace KNmCobonBD.Tests
{
    /// <summary>Lost connections, reconnects and the error paths of KNmCobon.</summary>
    public class ConnectionTests : IClassFixture<AppServerFixture>
    {
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly AppServerFixture server;

        public ConnectionTests(AppServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void AfterTheServerRestarts_ReconnectingCallsLogInAgain()
        {
            KNmCobon cobon = server.Login();
            server.Kill();
            server.Start();

            // The first call after the restart throws a COMException whose message starts with the
            // WCF exception type and ends with the inactivity text.
            COMException lost = Assert.Throws<COMException>(() => cobon.Generic(new object[] { "SELECT 1" }, out _));
            Assert.StartsWith("System.ServiceModel.", lost.Message);
            Assert.EndsWith(Inactivity, lost.Message);

            object parameters = DBNull.Value, owner = null;
            object[] packet = (object[])cobon.AS_GetRecords("USERS", -1, out int count, 0, "", ref parameters, ref owner);
            Assert.Equal(new object[] { "ana", "secreta" }, (object[])packet[1]);
        }

        [Fact]
        public void ErrorsReachTheCaller_AsTheCodeSetsOut()
        {
            KNmCobon cobon = new KNmCobon();
            Assert.Throws<COMException>(() => cobon.BuscarFechaServidor());

            cobon.Set_Appserver("localhost", server.Port);
            COMException fault = Assert.Throws<COMException>(() => cobon.BuscarFechaServidor());
            Assert.Equal("Sesion no iniciada", fault.Message);

            // A plain string where an object[] is wanted throws InvalidCastException, not
            // COMException.
            Assert.Throws<InvalidCastException>(() => cobon.AS_DataRequest("USERS", "ana"));

            cobon.Set_Appserver("localhost", AppServerFixture.FreePort());
            // With nothing listening, ProgramLogin still returns 0 but fills error. Procesar
            // returns 0 with data 0.
            Assert.Equal(0, cobon.ProgramLogin(new object[] { "ana", "secreta" }, out object data, out string error));
            Assert.NotEmpty(error);
            Assert.Equal(0, cobon.Procesar(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
            cobon.Dispose();
        }
    }
}
