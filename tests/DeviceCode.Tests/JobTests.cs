/*
 * Each test starts a ZalnorelUnit on free loopback ports through Units, opens the program-side
 * control objects to it and drives the SCPI and bridge command classes, then checks answers that
 * the unit builds from its own state. OUTn feeds INn in the unit, so tests arm an input first and
 * read scheduled pulses back with scpiGetCatchEventTime, in the order they were fired. Tests that
 * send time fields set the Czech culture first. Test parallelization is off for the assembly, so
 * that culture change cannot reach another test mid-run.
 */
using System.Globalization;
using Xunit;
using ZalnorelDevice;

namespace DeviceCode.Tests;

/// <summary>
/// One test a job, through the calls in the order the programs make them.
/// </summary>
public class JobTests
{
    [Fact]
    public void EvvoDorMeasurementCycleFetchesTheBurstTriggeredOnOut2()
    {
        Units.UseCzechCulture();
        using ZalnorelUnit unit = Units.Start("voltmeter");
        EvvoDor.ZALNORELControl trigbox = Units.OpenEvvoDor(unit);
        EvvoDor.ZALNORELScpiCmds zalnorelCmds = new EvvoDor.ZALNORELScpiCmds(trigbox);
        EvvoDor.VmetScpiCmds vmetCmds = new EvvoDor.VmetScpiCmds(trigbox);
        // IN2 is wired to OUT2 in the stand-in, so the scheduled pulses can be read back.
        zalnorelCmds.scpiCatchEventInit(2, "POSITIVE", true);

        // initMeasurement
        zalnorelCmds.scpiEnableUartBridge("9600", "2", "NONE");
        // The 100 values asserted at the end hold only if this call leaves TRIG:COUNT at 100,
        // since the voltmeter answers FETCH? with that many readings.
        vmetCmds.setBurstTriggerMeas(100, "VOLT:DC 10,MAX");
        // TIME:VALUE? returns the seconds since the unit started, with six decimals and a point,
        // hence the invariant parse whatever the current culture.
        double burstStartTime = Convert.ToDouble(zalnorelCmds.scpiGetSystemTime(), CultureInfo.InvariantCulture);
        // The start is five seconds after the time read. Its point is swapped for a comma, so a
        // read of 12.345678 is sent as "17,345678".
        zalnorelCmds.scpiGenEventOut2("EVENT", "EDGE", "POS", Convert.ToString(burstStartTime + 5, CultureInfo.InvariantCulture).Replace('.', ','), true, Convert.ToString(10000000));
        // Enabling sets the first of the four fields (enabled, baud rate, stop bits, parity) to 1.
        Assert.Equal(new[] { "1", "9600", "2", "NONE" }, zalnorelCmds.scpiGetUartSettings());

        // processMeasData
        zalnorelCmds.scpiDeactivateOut(2);
        List<double> values = vmetCmds.fetchDataFromBurst();
        zalnorelCmds.scpiDisableUartBridge();

        Assert.Equal(100, values.Count);
        // Readings follow sin(i/10) plus small noise, so more than one distinct value shows that
        // they were parsed from the reply and not repeated.
        Assert.True(values.Distinct().Count() > 1);
        // Only the whole seconds are checked, (long)12.345678 + 5 = 17 for the read above, as the
        // fraction depends on the time read.
        Assert.StartsWith("2,POS," + ((long)burstStartTime + 5) + ".", zalnorelCmds.scpiGetCatchEventTime());
        // Disabling clears only the enabled field; the other USART fields stay as set.
        Assert.Equal("0", zalnorelCmds.scpiGetUartSettings()[0]);
    }

    [Fact]
    public void StatusPollOfBothWindowsReadsTimeAndMasterState()
    {
        Units.UseCzechCulture();
        using ZalnorelUnit unit = Units.Start();
        EvvoDor.ZALNORELScpiCmds evvoDor = new EvvoDor.ZALNORELScpiCmds(Units.OpenEvvoDor(unit));
        ZALNOREL_Testing.ZALNORELScpiCmds testing = new ZALNOREL_Testing.ZALNORELScpiCmds(Units.OpenTesting(unit));

        // The two program variants each open their own SCPI connection to the same unit and its
        // one clock.
        double first = Convert.ToDouble(evvoDor.scpiGetSystemTime(), CultureInfo.InvariantCulture);
        Assert.Equal("master", evvoDor.scpiGetSyncState().ToLower());
        double second = Convert.ToDouble(testing.scpiGetSystemTime(), CultureInfo.InvariantCulture);
        Assert.Equal("master", testing.scpiGetSyncState().ToLower());

        // The unit's Stopwatch keeps running, so a later query is larger even on another
        // connection.
        Assert.True(second > first);
    }

    [Fact]
    public void TestingMessageTestPassesOnAnEchoingBridge()
    {
        using ZalnorelUnit unit = Units.Start("echo");
        ZALNOREL_Testing.ZALNORELControl zalnorel = Units.OpenTesting(unit);
        new ZALNOREL_Testing.ZALNORELScpiCmds(zalnorel).scpiEnableUartBridge("115200", "2", "NONE");
        ZALNOREL_Testing.TestCmds testObj = new ZALNOREL_Testing.TestCmds(zalnorel);

        Assert.True(testObj.sendAndReceiveTestMsg());
        Assert.True(testObj.sendAndReceiveTestMsg());
    }

    [Fact]
    public void TestingSchedulesOut2PulsesFromAWholeSecondWithTheHoldoffPerUnit()
    {
        Units.UseCzechCulture();
        using ZalnorelUnit unit = Units.Start();
        ZALNOREL_Testing.ZALNORELScpiCmds scpi = new ZALNOREL_Testing.ZALNORELScpiCmds(Units.OpenTesting(unit));
        // Passing false keeps IN2 armed after a capture, so both pulses below are queued.
        scpi.scpiCatchEventInit(2, "POSITIVE", false);

        // initTriggerBoxes: unit i starts at (int)time + 5 + i * 50 us.
        for (int i = 0; i < 2; i++)
        {
            // A fixed time of 1234.56 gives start times of 1239 and about 1239.00005, sent with a
            // decimal comma. The unit reads the part after the comma as nanoseconds, so the checks
            // below show that the program turns the fraction into nanoseconds.
            scpi.scpiGenEventOut2("EVENT", "EDGE", "POS", Convert.ToString((int)1234.56 + 5.0 + i * 50e-6, CultureInfo.InvariantCulture).Replace('.', ','), true, "1000000000");
        }

        // Events leave the unit's queue in firing order.
        Assert.Equal("2,POS,1239.000000000\r\n", scpi.scpiGetCatchEventTime());
        Assert.Equal("2,POS,1239.000050000\r\n", scpi.scpiGetCatchEventTime());
    }

    [Fact]
    public void BldcCommandsReachTheBridgeAsText()
    {
        using ZalnorelUnit unit = Units.Start("echo");
        EvvoDor.ZALNORELControl zalnorel = Units.OpenEvvoDor(unit);
        EvvoDor.BldcScpiCmds bldc = new EvvoDor.BldcScpiCmds(zalnorel);

        // The echo bridge sends each command back, so a bridge read with an empty send returns the
        // text the program wrote.
        bldc.setModeReference();
        Assert.Equal("BLDC:MODe:REFerence\r\n", zalnorel.sendAndRecvBridge("", true, 0, "\r\n"));
        // The phase passes through as plain decimal digits, with no scaling.
        bldc.setPhase(1073741824);
        Assert.Equal("BLDC:CONFigure:PHAse 1073741824\r\n", zalnorel.sendAndRecvBridge("", true, 0, "\r\n"));
        bldc.setModeStop();
        Assert.Equal("BLDC:MODe:STOP\r\n", zalnorel.sendAndRecvBridge("", true, 0, "\r\n"));
    }

    [Fact]
    public void EthernetSettingsAreSetAndDefaultsRestored()
    {
        using ZalnorelUnit unit = Units.Start();
        EvvoDor.ZALNORELScpiCmds scpi = new EvvoDor.ZALNORELScpiCmds(Units.OpenEvvoDor(unit));

        // The masked boxes pad the address parts with spaces.
        scpi.setEthernetSettings("192.168.  1. 20", " 10.  0.  0.  1", "255.255.  0.  0");
        Assert.Equal("10.0.0.1", scpi.scpiGetGW());
        Assert.Equal("255.255.0.0", scpi.scpiGetNetmask());

        // The unit's defaults come from Reset, which runs at start and on *RST; these checks
        // expect defaultSettings to bring them back.
        scpi.defaultSettings();
        Assert.Equal("192.168.1.1", scpi.scpiGetGW());
        Assert.Equal("255.255.255.0", scpi.scpiGetNetmask());
    }

    [Fact]
    public void ArmedInputCatchesOneEventAndDisabledInputNone()
    {
        Units.UseCzechCulture();
        using ZalnorelUnit unit = Units.Start();
        EvvoDor.ZALNORELScpiCmds scpi = new EvvoDor.ZALNORELScpiCmds(Units.OpenEvvoDor(unit));

        // Passing true arms IN1 for one capture, and the unit drops the arming after the first
        // event it catches.
        scpi.scpiCatchEventInit(1, "BOTH", true);
        scpi.scpiGenEventOut1("EVENT", "EDGE", "POS", "0,0");
        scpi.scpiGenEventOut1("EVENT", "EDGE", "POS", "3,0");
        // "0,0" is stored as 0 seconds and 0 nanoseconds, padded to nine digits.
        Assert.Equal("1,POS,0.000000000\r\n", scpi.scpiGetCatchEventTime());
        // The second OUT1 event came after disarming, so the queue is empty and the unit answers
        // NONE.
        Assert.Equal("NONE\r\n", scpi.scpiGetCatchEventTime());

        scpi.scpiCatchEventInit(2, "BOTH", false);
        // Disabling removes the arming, so the OUT2 event is dropped even though IN2 was armed for
        // repeated capture.
        scpi.scpiCatchEventDisable(2);
        scpi.scpiGenEventOut2("EVENT", "EDGE", "POS", "4,0", false, "0");
        Assert.Equal("NONE\r\n", scpi.scpiGetCatchEventTime());
    }
}
