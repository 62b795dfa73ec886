using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace KAcReporBD.Tests
{
    public class KAcReporTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Text the tests expect at the end of a COMException message after a lost session or a
        /// timeout, placed right after the exception type name.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        const string NoSession = "No session was started: log in first";
        const string BadLogin = "The user or password is not valid";
        readonly StandIn standIn;
        /// <summary>
        /// These receive the out and ref arguments. xUnit builds a new instance for every test, so
        /// their values never carry over from one test to another.
        /// </summary>
        object dataOut, owner;
        string error;
        int count;

        public KAcReporTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        KAcRepor Open(string server)
        {
            KAcRepor repor = new KAcRepor();
            repor.Set_Appserver(server, "KAcReporWCF");
            return repor;
        }

        KAcRepor Login(string password = "secret")
        {
            KAcRepor repor = Open(standIn.Server);
            repor.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
            return repor;
        }

        [Fact]
        public void LoginStartsTheSession()
        {
            using KAcRepor repor = Open(standIn.Server);
            Assert.Equal(0, repor.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void GetRecordsSendsOneValueAsAnArrayAndHandsParamsBackEmpty()
        {
            using KAcRepor repor = Login();
            object param = 5;
            Assert.Equal("Employees|SELECT 1|{'5'}", repor.AS_GetRecords("Employees", -1, out count, 0, "SELECT 1", ref param, ref owner));
            Assert.Equal(1, count);
            Assert.Equal("", param);
        }

        [Fact]
        public void ApplyUpdatesGivesDBNullForANullAnswer()
        {
            using KAcRepor repor = Login();
            Assert.Equal(DBNull.Value, repor.AS_ApplyUpdates("Employees", "delta", 0, out count, ref owner));
            Assert.Equal(0, count);
            Assert.Equal("delta", owner);
        }

        [Fact]
        public void ProviderInformation()
        {
            using KAcRepor repor = Login();
            owner = "x";
            Assert.Equal("Employees|x", repor.AS_GetParams("Employees", ref owner));
            Assert.Equal("Employees", repor.AS_GetProviderNames());
        }

        [Fact]
        public void ProviderRequests()
        {
            using KAcRepor repor = Login();
            // DBNull is expected to reach the server as an array holding one empty string, hence
            // {''}.
            Assert.Equal("Employees|{''}", repor.AS_DataRequest("Employees", DBNull.Value));
            Assert.Equal("Employees|7|2", repor.AS_RowRequest("Employees", 7, 2, ref owner));
            object param = "p";
            repor.AS_Execute("Employees", "DELETE", ref param, ref owner);
            Assert.Equal("Employees|DELETE|p", owner);
        }

        [Fact]
        public void RunSql()
        {
            using KAcRepor repor = Login();
            Assert.Equal(0, repor.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void GenericSendsDBNullAsEmptyString()
        {
            using KAcRepor repor = Login();
            Assert.Equal(1, repor.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void ServerDate()
        {
            using KAcRepor repor = Login();
            Assert.InRange(repor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramPathsAndExits()
        {
            using KAcRepor repor = Login();
            repor.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "p=1", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "A/ana/NOM01?p=1" }, dataOut);
            repor.ActualizarSalidas("NOM01");
            standIn.WaitForLine("ana ActualizarSalidas NOM01");
        }

        [Fact]
        public void CompanyAndRmt()
        {
            using KAcRepor repor = Login();
            repor.AsignaEmpresa(new object[] { "07" });
            standIn.WaitForLine("ana AsignaEmpresa 07");
            Assert.Equal(2, repor.GenerarRMT(new object[] { "07", "2026" }));
        }

        [Fact]
        public void ServiceFaultIsACOMExceptionWithTheFaultText()
        {
            using KAcRepor repor = Open(standIn.Server);
            Assert.Equal(NoSession, Assert.Throws<COMException>(() => repor.Generic(new object[] { 1 }, out dataOut)).Message);
        }

        [Fact]
        public void GetRecordsReconnectsAndLogsInAgain()
        {
            using KAcRepor repor = Login();
            // Restart drops the session. AS_GetRecords is expected to connect again, log in again
            // and still return the echo.
            standIn.Restart();
            object param = 5;
            Assert.Equal("Employees|SELECT 1|{'5'}", repor.AS_GetRecords("Employees", -1, out count, 0, "SELECT 1", ref param, ref owner));
            standIn.WaitForLine("- ProgramLogin ana");
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KAcRepor repor = Login();
            repor.Dispose();
            // After Dispose, a call is expected to fail as a COMException whose message begins
            // with the ObjectDisposedException type name.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => repor.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void GetRecordsSendsDBNullAsEmptyStringArraysAsTheyAreAndNullCommandTextAsEmpty()
        {
            using KAcRepor repor = Login();
            object param = DBNull.Value;
            // A null CommandText is expected to arrive empty, which leaves nothing between the two
            // "|" signs. The next call sends an array unchanged, and RecsOut counts its two items.
            Assert.Equal("Employees||{''}", repor.AS_GetRecords("Employees", -1, out count, 0, null, ref param, ref owner));
            param = new object[] { 1, "a" };
            Assert.Equal("Employees|x|{'1','a'}", repor.AS_GetRecords("Employees", -1, out count, 0, "x", ref param, ref owner));
            Assert.Equal(2, count);
        }

        [Fact]
        public void LoginFailures()
        {
            using (KAcRepor repor = Open(standIn.Server))
            {
                Assert.Equal(1, repor.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                Assert.Equal(BadLogin, error);
            }
            // The port was free when FreePort checked it, so the connection fails. ProgramLogin is
            // still expected to return 0, with the connection error in error and 0 in dataOut.
            using (KAcRepor repor = Open("localhost:" + StandIn.FreePort()))
            {
                Assert.Equal(0, repor.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
                Assert.Contains("Could not connect", error);
                Assert.Equal(0, dataOut);
            }
        }

        [Fact]
        public void AfterALostConnectionOnlyTheReconnectingMethodsRetry()
        {
            using KAcRepor repor = Login();
            standIn.Restart();
            // Generic does not log in again. Its message is expected to be a System.ServiceModel
            // exception type name followed directly by the inactivity text, while
            // BuscarFechaServidor puts two spaces between them.
            string message = Assert.Throws<COMException>(() => repor.Generic(new object[] { 1 }, out dataOut)).Message;
            Assert.StartsWith("System.ServiceModel.", message);
            Assert.EndsWith("Exception" + Inactivity, message);
            Assert.EndsWith("Exception  " + Inactivity, Assert.Throws<COMException>(() => repor.BuscarFechaServidor()).Message);
            object param = "p";
            // AS_Execute is expected to report the failure with neither the inactivity text nor a
            // leading type name.
            message = Assert.Throws<COMException>(() => repor.AS_Execute("Employees", "DELETE", ref param, ref owner)).Message;
            Assert.DoesNotContain(Inactivity, message);
            Assert.DoesNotMatch("^System\\.", message);
            // EjecutarSQL is expected to reconnect and succeed.
            Assert.Equal(0, repor.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
        }

        [Fact]
        public void AFailedLoginAgainEndsInACOMExceptionWithTheServerText()
        {
            using KAcRepor repor = Login("");
            standIn.Restart();
            object param = 5;
            // The stored login had an empty password, so the repeated login after Restart fails
            // too, and its BadLogin text is expected as the COMException message.
            Assert.Equal(BadLogin, Assert.Throws<COMException>(() => repor.AS_GetRecords("Employees", -1, out count, 0, "x", ref param, ref owner)).Message);
        }

        [Fact]
        public void WrongTypesFailTheCast()
        {
            using KAcRepor repor = Login();
            // 5 is not an array. AS_DataRequest is expected to let the InvalidCastException
            // through, while GenerarRMT wraps it with the type name and two spaces.
            Assert.Throws<InvalidCastException>(() => repor.AS_DataRequest("Employees", 5));
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => repor.GenerarRMT(5)).Message);
        }

        [Fact]
        public void DisposeAbortsAFaultedChannelAndSkipsAMissingOne()
        {
            // A KAcRepor that never connected must dispose without throwing.
            new KAcRepor().Dispose();
            KAcRepor repor = Login();
            standIn.Restart();
            // The first call finds the session gone, the second faults the channel.
            Assert.Throws<COMException>(() => repor.BuscarFechaServidor());
            Assert.Throws<COMException>(() => repor.BuscarFechaServidor());
            // Here Dispose meets a faulted channel and is expected not to throw.
            repor.Dispose();
        }

        [Fact]
        public void DataRequestReportsATimeoutWithTheInactivityMessage()
        {
            // The listener takes TCP connections but never answers, so the call waits until the
            // client times out. The message is expected to be the TimeoutException full name
            // followed by the inactivity text.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using KAcRepor repor = Open("localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port);
            Assert.Equal(typeof(TimeoutException).FullName + Inactivity, Assert.Throws<COMException>(() => repor.AS_DataRequest("Employees", DBNull.Value)).Message);
            silent.Stop();
        }
    }
}
