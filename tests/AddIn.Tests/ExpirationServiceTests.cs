/*
 * Tests LicenseService's three activation calls against a local server that refuses every request,
 * and against a port where nothing listens. Each test first points the process-wide base URL at
 * its own endpoint, so no test depends on what an earlier one set.
 */
using System.Net;
using System.Net.Sockets;
using Expiration;
using LicenseServerStub;
using Xunit;

// LicenseService keeps one base URL for the process, so its tests share this class and one collection
// with the add-in's licence tests.
[Collection("LicenseService")]
public class ExpirationServiceTests
{
    private static readonly LicenseKey Device = new LicenseKey("ab12-cd34");

    /// <summary>
    /// Binding to port 0 makes the OS pick a free loopback port; the listener is stopped at once so
    /// the test can reuse the number, which is only likely to stay free until then.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void StandInRefusesEveryActivation()
    {
        using (var server = new RefusingLicenseServer(FreePort()))
        {
            server.Start();
            LicenseService.SetBaseUrl(server.BaseUrl);
            // All three activation routes must come back the same way: the server answered, so the
            // state is not offline, but it holds no licence key and carries the server's refusal
            // as its signature.
            foreach (var state in new[] { LicenseService.ActivateByKey("KEY-1", Device, "1.0"), LicenseService.ActivateByLicense("L-1", Device, "1.0"), LicenseService.ActivateForDevice(Device, "1.0") })
            {
                Assert.False(state.IsOffline());
                Assert.Null(state.GetLicenseKey());
                Assert.Equal("unknown_key", state.GetSignature());
            }
        }
    }

    [Fact]
    public void ClosedPortComesBackOfflineWithACause()
    {
        // Nothing listens on the port just released by FreePort, so the request cannot connect and
        // the call must report an offline state that still carries a device id.
        LicenseService.SetBaseUrl("http://127.0.0.1:" + FreePort());
        var state = LicenseService.ActivateByKey("KEY-1", Device, "1.0");
        Assert.True(state.IsOffline());
        Assert.Null(state.GetLicenseKey());
        Assert.False(string.IsNullOrEmpty(state.DeviceId));
    }
}
