/*
 * Checks the rules and failure paths of both program variants, EvvoDor and ZALNOREL_Testing,
 * against a ZalnorelUnit or a bare socket peer. A refused connect returns false. A lost or
 * cut-short link raises each variant's own ZALNORELControlConnectionException. Out-of-range
 * inputs, outputs and signal types throw ArgumentException. Bridge settings and event times are
 * read in the format the unit produces. Most tests run the same calls through both variants.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZalnorelDevice;

namespace DeviceCode.Tests;

/// <summary>
/// The rules and error paths the jobs rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void ConnectingWhereNothingListensFails()
    {
        // Binding to port 0 gets a free port from the system. Stopping the listener at once leaves
        // a port where nothing listens, so every connect is refused.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // One port serves as both the SCPI and the bridge port. Both open and connectToBridge must
        // report the refusal as false, not throw.
        EvvoDor.ZALNORELControl evvoDor = new EvvoDor.ZALNORELControl(port, Units.LOOPBACK, port);
        Assert.False(evvoDor.open());
        Assert.False(evvoDor.connectToBridge());
        ZALNOREL_Testing.ZALNORELControl testing = new ZALNOREL_Testing.ZALNORELControl(port, Units.LOOPBACK, port);
        Assert.False(testing.open());
        Assert.False(testing.connectToBridge());
    }

    [Fact]
    public void LostConnectionRaisesConnectionException()
    {
        // There is no using block, because the unit is disposed midway through the test.
        ZalnorelUnit unit = Units.Start();
        EvvoDor.ZALNORELScpiCmds scpi = new EvvoDor.ZALNORELScpiCmds(Units.OpenEvvoDor(unit));
        ZALNOREL_Testing.ZALNORELControl bridge = Units.OpenTesting(unit);
        // Dispose stops both listeners and closes every client connection the unit holds, so both
        // programs' sockets lose their peer.
        unit.Dispose();

        // The first writes after the unit has gone may still be buffered.
        Assert.Throws<EvvoDor.ZALNORELControlConnectionException>(() =>
        {
            // Fifty attempts give the local socket time to learn of the close; only one of them
            // has to throw.
            for (int i = 0; i < 50; i++)
                scpi.scpiDeactivateOut(2);
        });
        Assert.Throws<ZALNOREL_Testing.ZALNORELControlConnectionException>(() =>
        {
            // Bridge writes fail the same way, and the Testing variant must raise its own
            // exception type.
            for (int i = 0; i < 50; i++)
                bridge.sendBridgeData("x");
        });
    }

    [Fact]
    public void BurstWithAReadingThatIsNoNumberGivesNoValues()
    {
        // The echoing bridge returns "FETCH?" itself instead of readings.
        using ZalnorelUnit unit = Units.Start("echo");
        EvvoDor.VmetScpiCmds vmetCmds = new EvvoDor.VmetScpiCmds(Units.OpenEvvoDor(unit));

        // A reply that does not parse as readings must give an empty list, not an exception.
        Assert.Empty(vmetCmds.fetchDataFromBurst());
    }

    [Fact]
    public void FaultyEchoFailsTheMessageTest()
    {
        using ZalnorelUnit unit = Units.Start("echo");
        ZALNOREL_Testing.ZALNORELControl zalnorel = Units.OpenTesting(unit);
        // A stray byte ahead of the echo shifts every symbol of the test message.
        zalnorel.sendBridgeData("x");

        // The shifted echo must be reported as false, not thrown.
        Assert.False(new ZALNOREL_Testing.TestCmds(zalnorel).sendAndReceiveTestMsg());
    }

    [Fact]
    public void UnknownInputsOutputsAndSignalsAreRejected()
    {
        // No connection is opened, so each call below must throw ArgumentException on its
        // arguments alone.
        EvvoDor.ZALNORELScpiCmds evvoDor = new EvvoDor.ZALNORELScpiCmds(new EvvoDor.ZALNORELControl(0, Units.LOOPBACK, 0));
        // Input 3, input 0 and output 3 fall outside what the programs accept, even though the
        // unit itself takes OUT3.
        Assert.Throws<ArgumentException>(() => evvoDor.scpiCatchEventInit(3, "BOTH", true));
        Assert.Throws<ArgumentException>(() => evvoDor.scpiCatchEventDisable(0));
        Assert.Throws<ArgumentException>(() => evvoDor.scpiDeactivateOut(3));
        // SINE and IRIG-B are rejected as signal types for OUT1 and OUT2, while EVENT is accepted.
        Assert.Throws<ArgumentException>(() => evvoDor.scpiGenEventOut1("SINE", "EDGE", "POS", "1,0"));
        Assert.Throws<ArgumentException>(() => evvoDor.scpiGenEventOut2("IRIG-B", "EDGE", "POS", "1,0", false, "0"));

        ZALNOREL_Testing.ZALNORELScpiCmds testing = new ZALNOREL_Testing.ZALNORELScpiCmds(new ZALNOREL_Testing.ZALNORELControl(0, Units.LOOPBACK, 0));
        Assert.Throws<ArgumentException>(() => testing.scpiCatchEventInit(0, "BOTH", true));
        Assert.Throws<ArgumentException>(() => testing.scpiCatchEventDisable(3));
        Assert.Throws<ArgumentException>(() => testing.scpiDeactivateOut(3));
        Assert.Throws<ArgumentException>(() => testing.scpiGenEventOut1("SINE", "EDGE", "POS", "1,0"));
        Assert.Throws<ArgumentException>(() => testing.scpiGenEventOut2("IRIG-B", "EDGE", "POS", "1,0", false, "0"));
    }

    [Fact]
    public void BridgeSettingsAreParsedFromTheUnitsText()
    {
        using ZalnorelUnit unit = Units.Start();
        EvvoDor.ZALNORELScpiCmds scpi = new EvvoDor.ZALNORELScpiCmds(Units.OpenEvvoDor(unit));

        // A stop-bit value of 1.5 is passed as text, and the unit stores and returns "1.5"
        // unchanged.
        scpi.scpiEnableUartBridge("115200", "1.5", "EVEN");
        Assert.Equal(new[] { "1", "115200", "1.5", "EVEN" }, scpi.scpiGetUartSettings());
        scpi.scpiEnableSpiBridge("2000000");
        // SPI settings read back as two fields: enabled and baud rate.
        Assert.Equal(new[] { "1", "2000000" }, scpi.scpiGetSpiSettings());

        // A second connection sees the same unit state. Disabling through it sets only the enabled
        // field to 0.
        ZALNOREL_Testing.ZALNORELScpiCmds testing = new ZALNOREL_Testing.ZALNORELScpiCmds(Units.OpenTesting(unit));
        testing.scpiDisableUartBridge();
        Assert.Equal(new[] { "0", "115200", "1.5", "EVEN" }, testing.scpiGetUartSettings());
    }

    [Fact]
    public void EventTimeFractionIsSentInNanosecondsWhateverTheCulture()
    {
        // A decimal point culture: the time is still "seconds,fraction".
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        using ZalnorelUnit unit = Units.Start();
        EvvoDor.ZALNORELScpiCmds scpi = new EvvoDor.ZALNORELScpiCmds(Units.OpenEvvoDor(unit));
        scpi.scpiCatchEventInit(1, "BOTH", false);
        scpi.scpiCatchEventInit(2, "BOTH", false);

        // "12,5" is stored as 12.500000000. The digits after the comma are read as a decimal
        // fraction and sent as 500000000 ns.
        scpi.scpiGenEventOut1("EVENT", "EDGE", "POS", "12,5");
        // The empty fraction in "7," counts as zero. NEGATIVE is queued as NEG because the unit
        // marks an event NEG when any argument starts with NEG.
        scpi.scpiGenEventOut2("EVENT", "PULS", "NEGATIVE", "7,", false, "0");
        // A unit time of whole seconds is formatted with no fraction.
        scpi.scpiGenEventOut2("EVENT", "EDGE", "POS", "8", false, "0");

        Assert.Equal("1,POS,12.500000000\r\n", scpi.scpiGetCatchEventTime());
        Assert.Equal("2,NEG,7.000000000\r\n", scpi.scpiGetCatchEventTime());
        Assert.Equal("2,POS,8.000000000\r\n", scpi.scpiGetCatchEventTime());

        ZALNOREL_Testing.ZALNORELScpiCmds testing = new ZALNOREL_Testing.ZALNORELScpiCmds(Units.OpenTesting(unit));
        // In "3,25" the digits after the comma mean 0.25 s, not 25 ns, giving 3.250000000.
        testing.scpiGenEventOut1("EVENT", "EDGE", "POS", "3,25");
        testing.scpiGenEventOut2("EVENT", "EDGE", "POS", "4,75", false, "0");

        Assert.Equal("1,POS,3.250000000\r\n", testing.scpiGetCatchEventTime());
        Assert.Equal("2,POS,4.750000000\r\n", testing.scpiGetCatchEventTime());
    }

    [Fact]
    public void ReplyCutShortRaisesConnectionExceptionAndABridgeFailureKeepsScpi()
    {
        using ZalnorelUnit unit = Units.Start();
        // The peer sends "+1.0" with no CR LF and then closes its sending side, so a reader
        // waiting for the line end meets the end of the stream.
        int hangUp = Units.StartPeerThatHangsUp("+1.0");

        // Both ports point at the hang-up peer, so SCPI exchanges get the cut reply.
        EvvoDor.ZALNORELControl evvoDor = new EvvoDor.ZALNORELControl(hangUp, Units.LOOPBACK, hangUp);
        Assert.True(evvoDor.open());
        // The cut reply must surface as a lost connection, not come back as "+1.0".
        Units.AssertFailsInTime<EvvoDor.ZALNORELControlConnectionException>(() => evvoDor.sendAndRecvScpi("TIME:VALue?", true));
        ZALNOREL_Testing.ZALNORELControl testing = new ZALNOREL_Testing.ZALNORELControl(hangUp, Units.LOOPBACK, hangUp);
        Assert.True(testing.open());
        Units.AssertFailsInTime<ZALNOREL_Testing.ZALNORELControlConnectionException>(() => testing.sendAndRecvScpi("TIME:VALue?", true));

        // The bridge peer hangs up; the SCPI link to the unit stays in use.
        evvoDor = new EvvoDor.ZALNORELControl(unit.ScpiPort, Units.LOOPBACK, hangUp);
        Assert.True(evvoDor.open());
        // Connecting the bridge to the peer succeeds; the failure comes only with the first
        // exchange.
        Assert.True(evvoDor.connectToBridge());
        // FETCH? goes to the hang-up peer, which answers "+1.0" and closes its sending side.
        Units.AssertFailsInTime<EvvoDor.ZALNORELControlConnectionException>(() => evvoDor.sendAndRecvBridge("FETCH?\n", true, 0, "\r\n"));
        // SCPI and bridge use separate ports and so separate sockets. A failed bridge exchange
        // must leave SCPI working.
        Assert.Equal("MASTER\r\n", evvoDor.sendAndRecvScpi("TIME:SYNChronized?", true));
        testing = new ZALNOREL_Testing.ZALNORELControl(unit.ScpiPort, Units.LOOPBACK, hangUp);
        Assert.True(testing.open());
        Assert.True(testing.connectToBridge());
        Units.AssertFailsInTime<ZALNOREL_Testing.ZALNORELControlConnectionException>(() => testing.sendAndRecvBridge("x\r\n", true, 0, "\r\n"));
        Assert.Equal("MASTER\r\n", testing.sendAndRecvScpi("TIME:SYNChronized?", true));
    }
}
