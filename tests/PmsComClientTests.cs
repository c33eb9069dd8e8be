/*
 * Runs PmsComClient against a PmsHost opened on a free local port, so each test has its own server
 * and in-memory database. The constructor opens the host before pointing the client at it, and
 * Dispose releases the client before stopping the host. Most tests log in first, because the
 * service faults data calls made without a session. The tests also fix how the client reports
 * faults, timeouts and lost connections: as COMException or a return of 1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using PmsBridge;
using PmsServer;
using Xunit;

public class PmsComClientTests : IDisposable
{
    const string Service = "KNmPmsuiWCF";
    readonly string address;
    ServiceHost host;
    readonly PmsComClient client = new PmsComClient();

    public PmsComClientTests()
    {
        // Port 0 lets the system pick a free loopback port; the listener is stopped at once so the
        // host can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        address = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = PmsHost.Open(address, Service);
        client.Set_Appserver(address, Service);
    }

    public void Dispose()
    {
        client.Dispose();
        // Abort rather than Close, because some tests have already aborted the host, and Abort
        // does not wait for open sessions to end.
        host.Abort();
    }

    object[] Login()
    {
        object dataOut;
        string error;
        // The service accepts any non-empty user and password, and sends back the user and the
        // session id.
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        return (object[])dataOut;
    }

    object[] Sql(params object[] dataIn)
    {
        object dataOut;
        string error;
        Assert.Equal(0, client.EjecutarSQL(dataIn, out dataOut, out error));
        return (object[])dataOut;
    }

    [Fact]
    public void ProgramLogin_opens_the_session_or_returns_1_with_the_reason()
    {
        object dataOut;
        string error;
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
        Assert.Equal("User and password are required.", error);

        var session = Login();
        Assert.Equal("ana", session[0]);
        Assert.False(string.IsNullOrEmpty((string)session[1]));
    }

    [Fact]
    public void ProgramLogin_returns_1_with_the_reason_when_the_connection_is_lost()
    {
        Login();
        host.Abort();
        object dataOut;
        string error;
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.False(string.IsNullOrEmpty(error));
    }

    [Fact]
    public void A_service_fault_reaches_the_client_as_COMException_with_its_text()
    {
        // No login yet, so the service's check throws a FaultException, which the client is
        // expected to surface as COMException with the same text.
        var ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        Assert.Equal("Not logged in: call ProgramLogin first.", ex.Message);
    }

    [Fact]
    public void BuscarFechaServidor_gives_the_server_date()
    {
        Login();
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void EjecutarSQL_returns_the_rows_or_1_with_the_error()
    {
        Login();
        // The bound 7 comes back as the long 7L, and SQL null as null, since the service turns
        // DBNull values into null.
        var rows = Sql("select ?, 'a', null", 7);
        Assert.Equal(new object[] { 7L, "a", null }, (object[])rows[0]);

        object dataOut;
        string error;
        Assert.Equal(1, client.EjecutarSQL(new object[] { "select * from nowhere" }, out dataOut, out error));
        Assert.Contains("nowhere", error);
    }

    [Fact]
    public void Generic_sees_the_company_of_AsignaEmpresa_and_sends_DBNull_as_an_empty_string()
    {
        Login();
        client.AsignaEmpresa(new object[] { "ACME" });
        object dataOut;
        Assert.Equal(2, client.Generic(new object[] { "x", 3 }, out dataOut));
        Assert.Equal(new object[] { "ana", "ACME", "x", 3 }, (object[])dataOut);
        // DBNull as the whole input is expected to reach the service as a one-element array
        // holding "", so the count is 1.
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "ana", "ACME", "" }, (object[])dataOut);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_gives_each_program_path_with_the_params()
    {
        Login();
        Sql("insert into programas values (?, ?)", "P1", "/bin/p1");
        object dataOut;
        client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out dataOut);
        // P2 has no programas row, so its slot is an empty string; P1 gets its path, a space and
        // the params.
        Assert.Equal(new object[] { "/bin/p1 -x", "" }, (object[])dataOut);
    }

    [Fact]
    public void ActualizarSalidas_and_GenerarRMT_record_their_rows()
    {
        Login();
        client.ActualizarSalidas("P1");
        Assert.Equal("P1", ((object[])Sql("select codigo from salidas")[0])[0]);
        int id = client.GenerarRMT(new object[] { "a", 1 });
        Assert.Equal("a|1", ((object[])Sql("select datos from rmt where id = ?", id)[0])[0]);
    }

    [Fact]
    public void AS_calls_write_and_read_a_provider()
    {
        Login();
        object owner = "o", parameters = null;
        client.AS_Execute("", "create table t (k, v)", ref parameters, ref owner);
        int errors;
        // No row fails, so the service returns null, which the test expects back as DBNull.Value;
        // owner must come back unchanged.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("t", new object[] { new object[] { "", 1L }, new object[] { "b", 2L } }, 0, out errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Equal("o", owner);
        Assert.Contains("t", ((string)client.AS_GetProviderNames()).Split(','));

        int count;
        // Count 1 with no CommandText reads the whole table and keeps the first row; Params is
        // expected to come back as "".
        Assert.Equal(new object[] { new object[] { "", 1L } }, client.AS_GetRecords("t", 1, out count, 0, null, ref parameters, ref owner));
        Assert.Equal(1, count);
        Assert.Equal("", parameters);
        parameters = 2L;
        Assert.Equal(new object[] { new object[] { "b" } }, client.AS_GetRecords("t", -1, out count, 0, "select k from t where v = ?", ref parameters, ref owner));
        Assert.Equal("", parameters);

        // DBNull.Value is expected to arrive as the key "", which the first row holds in k, the
        // table's first column.
        Assert.Equal(new object[] { new object[] { "", 1L } }, client.AS_DataRequest("t", DBNull.Value));
        Assert.Equal(new object[] { "b", 2L }, client.AS_RowRequest("t", "b", 0, ref owner));
        Assert.Equal(new object[] { "k", "v" }, client.AS_GetParams("t", ref owner));
        parameters = new object[] { 5L };
        client.AS_Execute("t", "update t set v = ?", ref parameters, ref owner);
        // Params comes back as the count of changed rows: the update touches both rows.
        Assert.Equal(2, parameters);
    }

    [Fact]
    public void AS_ApplyUpdates_is_not_sent_again_when_the_reply_times_out()
    {
        Login();
        object owner = null, parameters = null;
        client.AS_Execute("", "create table t (k)", ref parameters, ref owner);
        var db = ((PmsHost)host).Db;
        // SQLite's update hook runs inside the insert, so this sleep keeps the call busy past the
        // one-second timeout set next.
        db.Update += (s, e) => Thread.Sleep(2000);
        ((IContextChannel)typeof(PmsComClient).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.FromSeconds(1);
        int errors;
        Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => client.AS_ApplyUpdates("t", new object[] { new object[] { 1L } }, 0, out errors, ref owner)).Message);
        // One row means the insert ran once: the timed-out call was not sent again.
        Assert.Equal(new object[] { 1L }, (object[])Sql("select count(*) from t")[0]);
    }

    [Fact]
    public void A_dropped_session_logs_in_again_and_retries()
    {
        Login();
        host.Abort();
        // The new host has a fresh database and no session for this client, so the next call only
        // works if the client logs in again.
        host = PmsHost.Open(address, Service);
        Assert.Equal(new object[] { 7L }, (object[])Sql("select ?", 7)[0]);
        host.Abort();
        host = PmsHost.Open(address, Service);
        object parameters = DBNull.Value, owner = null;
        int count;
        Assert.Equal(new object[] { new object[] { 1L } }, client.AS_GetRecords("", -1, out count, 0, "select 1", ref parameters, ref owner));
    }

    [Fact]
    public void Dispose_closes_the_channel()
    {
        Login();
        client.Dispose();
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
    }
}
