using System.Globalization;
using Xunit;
using ZalnorelDevice;

// The device classes keep their locks in static fields that every open replaces, so tests that
// open connections run one after another.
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
    /// The programs' time fields use the users' decimal comma.
    /// </summary>
    public static void UseCzechCulture()
    {
        CultureInfo.CurrentCulture = new CultureInfo("cs-CZ");
    }
}
