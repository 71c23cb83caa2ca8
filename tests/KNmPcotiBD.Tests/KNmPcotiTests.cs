using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPcotiServer;
using Xunit;

namespace KNmPcotiBD.Tests
{
    /// <summary>
    /// Each test goes through KNmPcoti as the client program does, against the stand-in app server
    /// opened in this process on a free loopback port.
    /// </summary>
    public class KNmPcotiTests : IDisposable
    {
        /// <summary>
        /// Tests only check that the message of a COMException ends with this text, after the
        /// server session was lost.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        private readonly KNmPcoti kNmPcoti = new KNmPcoti();
        /// <summary>
        /// Kept for the whole test so that RestartHost reopens at the same address the client was
        /// given in the constructor.
        /// </summary>
        private readonly int port;
        private ServiceHost host;
        private object dataOut;
        private string error;
        private object ownerData;

        public KNmPcotiTests()
        {
            // Port 0 lets the system pick a free loopback port. The listener is stopped again so
            // that the service host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KNmPcotiService.Open(port);
            kNmPcoti.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            AbortHost();
        }

        // Mono's listener can crash the process when a host is aborted right after a call, so the
        // call gets a moment to settle first.
        private void AbortHost()
        {
            Thread.Sleep(100);
            host.Abort();
        }

        private void Login()
        {
            Assert.Equal(0, kNmPcoti.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        // The server's session is gone: a new host takes the same port.
        private void RestartHost()
        {
            AbortHost();
            host = KNmPcotiService.Open(port);
        }

        // What the stand-in printed while the call ran, for the calls that give nothing back.
        private static string Printed(Action call)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                call();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            Assert.Equal(0, kNmPcoti.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void RefusedLoginReturnsOneWithTheErrorText()
        {
            Assert.Equal(1, kNmPcoti.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario requerido", error);
            // A lost connection is a failed login too, with the transport's text.
            RestartHost();
            // A lost session is expected to come back as a return of 1 with some error text, not
            // as an exception.
            Assert.Equal(1, kNmPcoti.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerFaultReachesTheCallerAsComException()
        {
            var e = Assert.Throws<COMException>(() => kNmPcoti.Generic(new object[] { "a" }, out dataOut));
            Assert.Equal("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void Generic()
        {
            Login();
            Assert.Equal(2, kNmPcoti.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
        }

        [Fact]
        public void DataIsSentAsTheArraysTheContractTakes()
        {
            Login();
            kNmPcoti.Generic(DBNull.Value, out dataOut);
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal("P|", kNmPcoti.AS_DataRequest("P", DBNull.Value));
            object parameters = "x";
            int recsOut;
            // A lone string "x" arrives as a one-element array, so RecsOut is 1. The ref
            // parameters are expected back as "".
            Assert.Equal("P|cmd|x", kNmPcoti.AS_GetRecords("P", -1, out recsOut, 0, "cmd", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Login();
            // Client and server share a clock here, so a minute either way is enough.
            Assert.InRange(kNmPcoti.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Login();
            Assert.Contains("ActualizarSalidas: PROG1", Printed(() => kNmPcoti.ActualizarSalidas("PROG1")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Login();
            kNmPcoti.BuscarPathProgramaArreglo(new object[] { "P1" }, "par", "tipo", "usu", out dataOut);
            Assert.Equal(new object[] { "P1", "par", "tipo", "usu" }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            Login();
            Assert.Equal(3, kNmPcoti.GenerarRMT(new object[] { "x", "y", "z" }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            Login();
            Assert.Contains("AsignaEmpresa: E01", Printed(() => kNmPcoti.AsignaEmpresa(new object[] { "E01" })));
        }

        [Fact]
        public void EjecutarSQL()
        {
            Login();
            Assert.Equal(1, kNmPcoti.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
        }

        [Fact]
        public void AS_GetRecords()
        {
            Login();
            object parameters = new object[] { "10", "20" };
            int recsOut;
            Assert.Equal("P|cmd|10,20", kNmPcoti.AS_GetRecords("P", -1, out recsOut, 0, "cmd", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdatesGivesANullResultBackAsDBNull()
        {
            Login();
            int errorCount;
            Assert.Equal(DBNull.Value, kNmPcoti.AS_ApplyUpdates("P", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void AS_DataRequest()
        {
            Login();
            Assert.Equal("P|x,y", kNmPcoti.AS_DataRequest("P", new object[] { "x", "y" }));
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Login();
            kNmPcoti.AS_DataRequest("A", DBNull.Value);
            kNmPcoti.AS_GetParams("B", ref ownerData);
            Assert.Equal("A,B", kNmPcoti.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams()
        {
            Login();
            ownerData = "o1";
            Assert.Equal("P|o1", kNmPcoti.AS_GetParams("P", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest()
        {
            Login();
            Assert.Equal("P|row|2", kNmPcoti.AS_RowRequest("P", "row", 2, ref ownerData));
        }

        [Fact]
        public void AS_Execute()
        {
            Login();
            object parameters = "p";
            kNmPcoti.AS_Execute("P", "cmd", ref parameters, ref ownerData);
            Assert.Equal("P|cmd|p", parameters);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            kNmPcoti.Dispose();
            // After Dispose, any call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => kNmPcoti.Generic(new object[] { "a" }, out dataOut));
        }

        [Fact]
        public void LostConnectionLogsInAgainWhereTheCallRetries()
        {
            Login();
            RestartHost();
            object parameters = new object[] { "10" };
            int recsOut;
            Assert.Equal("P|cmd|10", kNmPcoti.AS_GetRecords("P", -1, out recsOut, 0, "cmd", ref parameters, ref ownerData));
            RestartHost();
            // Generic is expected not to log in again, so the loss reaches the caller.
            var e = Assert.Throws<COMException>(() => kNmPcoti.Generic(new object[] { "a" }, out dataOut));
            Assert.EndsWith(Inactividad, e.Message);
        }

        // Mono reports a lost connection as a timeout. The server may have done a timed-out write,
        // so it is reported and not sent again, and the next call goes over a new session.
        [Fact]
        public void TimedOutWritesAreNotSentAgain()
        {
            Login();
            RestartHost();
            COMException e = null;
            Assert.DoesNotContain("EjecutarSQL", Printed(() => e = Assert.Throws<COMException>(() => kNmPcoti.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error))));
            Assert.EndsWith(Inactividad, e.Message);
            // The following call succeeds, so it went over a new, logged-in session.
            Assert.Equal(1, kNmPcoti.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            RestartHost();
            int errorCount;
            Assert.DoesNotContain("AS_ApplyUpdates", Printed(() => e = Assert.Throws<COMException>(() => kNmPcoti.AS_ApplyUpdates("P", "delta", 0, out errorCount, ref ownerData))));
            Assert.EndsWith(Inactividad, e.Message);
        }
    }
}
