using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmPcoutBD;
using Xunit;


namespace KNmPcoutBD.Tests
{
    /// <summary>
    /// Each test drives KNmPcout as the desktop client does, against the stand-in server opened
    /// in-process on this class's own port.
    /// </summary>
    public class KNmPcoutTests : IDisposable
    {
        private const string BaseAddress = "net.tcp://localhost:8741/";
        private const string Address = BaseAddress + "KNmPcoutWCF";
        /// <summary>
        /// xUnit runs the tests of one class one after another, so only one host holds this fixed
        /// address at a time.
        /// </summary>
        private ServiceHost host = KNmPcoutWCF.KNmPcoutWCF.Open(Address);

        public void Dispose()
        {
            // Abort ends the host without waiting for sessions to close, such as those of the
            // TimingOut clients that are never disposed.
            host.Abort();
        }

        private static KNmPcout LoggedIn()
        {
            KNmPcout client = new KNmPcout();
            client.Set_Appserver(BaseAddress, "KNmPcoutWCF");
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ADMIN", "secret" }, out dataOut, out error));
            return client;
        }

        /// <summary>
        /// Counts the requests that reach the server and holds each reply back for half a second,
        /// as a busy server does.
        /// </summary>
        private class SlowReplies : IDispatchMessageInspector, IEndpointBehavior
        {
            /// <summary>
            /// It is incremented from dispatcher threads, hence Interlocked.
            /// </summary>
            public int Requests;

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                Interlocked.Increment(ref Requests);
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                // 500 ms is longer than the 200 ms that TimingOut clients wait, so they give up
                // after the server has already received and handled the request.
                Thread.Sleep(500);
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
            public void Validate(ServiceEndpoint endpoint) { }
        }

        /// <summary>
        /// A logged-in client that waits only 200 ms for the server's answer.
        /// </summary>
        private static KNmPcout TimingOut()
        {
            // LoggedIn runs with the default timeout, so the login waits out the 500 ms delay of
            // SlowReplies and succeeds; only calls made after the timeout is set can time out.
            KNmPcout client = LoggedIn();
            // Reaches the private com field by reflection; if that field is renamed, GetField
            // returns null and this line throws.
            object channel = typeof(KNmPcout).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(200);
            return client;
        }

        private void Restart()
        {
            // The new host has new per-session instances, so a client's existing session and its
            // login are gone.
            host.Close();
            host = KNmPcoutWCF.KNmPcoutWCF.Open(Address);
        }

        [Fact]
        public void ProgramLogin_GivesInputBackOrTheServersErrorForAnEmptyUser()
        {
            KNmPcout client = new KNmPcout();
            client.Set_Appserver(BaseAddress, "KNmPcoutWCF");
            object dataOut;
            string error;

            Assert.Equal(1, client.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
            Assert.Equal("The user is missing", error);

            Assert.Equal(0, client.ProgramLogin(new object[] { "ADMIN", "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { "ADMIN", "secret" }, (object[])dataOut);
            client.Dispose();
        }

        [Fact]
        public void ProviderCalls_SendTheirInputInTheContractsShapeAndReturnTheServersAnswer()
        {
            KNmPcout client = LoggedIn();
            int recsOut;
            object parameters = 7;
            object ownerData = "";
            Assert.Equal("SELECT 1:7", client.AS_GetRecords("dspA", 0, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            Assert.Equal("SELECT 1:", client.AS_GetRecords("dspA", 0, out recsOut, 0, "SELECT", ref parameters, ref ownerData));

            int errorCount;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("dspA", null, 0, out errorCount, ref ownerData));
            Assert.Equal("1:", client.AS_DataRequest("dspB", DBNull.Value));
            Assert.Equal("dspA,dspB", client.AS_GetProviderNames());
            ownerData = "owner";
            Assert.Equal("owner", client.AS_GetParams("dspA", ref ownerData));
            Assert.Equal("row 3", client.AS_RowRequest("dspA", "row", 3, ref ownerData));
            object commandParams = "p";
            client.AS_Execute("dspA", "RUN", ref commandParams, ref ownerData);
            Assert.Equal("RUN p", commandParams);
            client.Dispose();
        }

        [Fact]
        public void ServerCalls_ReachTheServerAndReturnWhatItComputed()
        {
            KNmPcout client = LoggedIn();
            object dataOut;
            string error;
            // The DBNull.Value input counts as one item and comes back as an empty string after
            // the operation name.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "Generic", "" }, (object[])dataOut);
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("NM001");
            client.BuscarPathProgramaArreglo(new object[] { "NM001" }, "params", "A", "ADMIN", out dataOut);
            Assert.Equal(new object[] { "1:NM001", "params", "A", "ADMIN" }, (object[])dataOut);
            Assert.Equal(2, client.GenerarRMT(new object[] { 2026, 12 }));
            client.AsignaEmpresa(new object[] { 1 });
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "EjecutarSQL", "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);
            Assert.Equal(1, client.procesar(new object[] { 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "procesar", 5 }, (object[])dataOut);
            Assert.Equal(1, client.progreso(new object[] { 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "progreso", 5 }, (object[])dataOut);
            client.Dispose();
        }

        [Fact]
        public void Faults_ReachTheCallerAsComExceptionsWithTheirMessage()
        {
            KNmPcout client = new KNmPcout();
            client.Set_Appserver(BaseAddress, "KNmPcoutWCF");
            Assert.Equal("No login in this session", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            client.Dispose();

            client = LoggedIn();
            object ownerData = "";
            Assert.Equal("The provider name is empty", Assert.Throws<COMException>(() => client.AS_GetParams("", ref ownerData)).Message);
            Assert.Equal("The program code is empty", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
            client.Dispose();
        }

        [Fact]
        public void Reconnect_LogsInAgainOnANewChannelForRetryingCallsOnly()
        {
            KNmPcout client = LoggedIn();
            Restart();
            int recsOut;
            object parameters = 7;
            object ownerData = "";
            // After the restart the old session is gone, yet the server's answer still comes back,
            // so the call reached a new session that has a login.
            Assert.Equal("SELECT 1:7", client.AS_GetRecords("dsp", 0, out recsOut, 0, "SELECT", ref parameters, ref ownerData));

            Restart();
            object commandParams = "p";
            // After a second restart AS_Execute throws instead, so it is not one of the calls that
            // reconnect.
            Assert.Throws<COMException>(() => client.AS_Execute("dsp", "RUN", ref commandParams, ref ownerData));
            client.Dispose();

            // An update or SQL that timed out may have been done by the server: it is not sent again.
            SlowReplies slow = new SlowReplies();
            host.Close();
            // The host is built by hand rather than with Open so that SlowReplies can be added to
            // the endpoint before the host opens.
            host = new ServiceHost(typeof(KNmPcoutWCF.KNmPcoutWCF));
            host.AddServiceEndpoint(typeof(ServiceReference.IKNmPcoutWCF), new NetTcpBinding(SecurityMode.None), Address).Behaviors.Add(slow);
            host.Open();
            int errorCount;
            Assert.Throws<COMException>(() => TimingOut().AS_ApplyUpdates("dsp", "delta", 0, out errorCount, ref ownerData));
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => TimingOut().EjecutarSQL(new object[] { "UPDATE" }, out dataOut, out error));
            Assert.Equal(4, slow.Requests); // two logins, one update, one SQL
        }

        [Fact]
        public void Dispose_ClosesTheChannelAndSkipsAMissingOrFaultedOne()
        {
            // A client never pointed at a server has no channel to close, and Dispose must still
            // not throw.
            new KNmPcout().Dispose();

            KNmPcout client = LoggedIn();
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());

            client = LoggedIn();
            Restart();
            // This call fails after a restart instead of reconnecting, leaving a faulted channel
            // that Dispose must get past.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            client.Dispose();
        }
    }
}
