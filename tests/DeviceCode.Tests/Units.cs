using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ZalnorelDevice;

// Tests that open connections and set the culture run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceCode.Tests;

/// <summary>
/// Starts the device stand-in on free loopback ports and opens the programs' connections to it.
/// </summary>
internal static class Units
{
    public const string LOOPBACK = "127.0.0.1";

    public static ZalnorelUnit Start(string bridgeDevice = "echo")
    {
        ZalnorelUnit unit = new ZalnorelUnit(0, 0, bridgeDevice);
        unit.Start();
        return unit;
    }

    public static EvvoDor.ZALNORELControl OpenEvvoDor(ZalnorelUnit unit)
    {
        EvvoDor.ZALNORELControl control = new EvvoDor.ZALNORELControl(unit.ScpiPort, LOOPBACK, unit.BridgePort);
        Assert.True(control.open());
        Assert.True(control.connectToBridge());
        return control;
    }

    public static ZALNOREL_Testing.ZALNORELControl OpenTesting(ZalnorelUnit unit)
    {
        ZALNOREL_Testing.ZALNORELControl control = new ZALNOREL_Testing.ZALNORELControl(unit.ScpiPort, LOOPBACK, unit.BridgePort);
        Assert.True(control.open());
        Assert.True(control.connectToBridge());
        return control;
    }

    /// <summary>
    /// A peer that answers what first comes on each connection with the start of a reply and then
    /// stops sending, as a unit that goes away mid-reply.
    /// </summary>
    public static int StartPeerThatHangsUp(string partialReply)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        List<Socket> peers = new List<Socket>();
        new Thread(() =>
        {
            while (true)
            {
                Socket peer = listener.AcceptSocket();
                peers.Add(peer);
                new Thread(() =>
                {
                    peer.Receive(new byte[1024]);
                    peer.Send(Encoding.ASCII.GetBytes(partialReply));
                    peer.Shutdown(SocketShutdown.Send);
                }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// The exchange must end with the given error within seconds, not hang.
    /// </summary>
    public static void AssertFailsInTime<T>(Func<string> exchange) where T : Exception
    {
        Task<string> task = Task.Factory.StartNew(exchange, TaskCreationOptions.LongRunning);
        Assert.True(((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5)), "The exchange neither ended nor failed.");
        Assert.IsType<T>(task.Exception?.InnerException);
    }

    /// <summary>
    /// The programs' time fields use the users' decimal comma.
    /// </summary>
    public static void UseCzechCulture()
    {
        CultureInfo.CurrentCulture = new CultureInfo("cs-CZ");
    }
}
