// Stand-in for the ZALNOREL unit: starts it on 127.0.0.1 until the process is stopped (Ctrl+C).
// Options: --scpi-port N (5025), --bridge-port N (5027), --bridge echo|voltmeter (echo).
using ZalnorelDevice;

int scpiPort = 5025, bridgePort = 5027;
string bridge = "echo";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--scpi-port": scpiPort = int.Parse(args[i + 1]); break;
        case "--bridge-port": bridgePort = int.Parse(args[i + 1]); break;
        case "--bridge": bridge = args[i + 1]; break;
        default: throw new ArgumentException("Unknown option " + args[i]);
    }
}

using ZalnorelUnit unit = new ZalnorelUnit(scpiPort, bridgePort, bridge);
unit.Start();
Console.WriteLine($"ZALNOREL stand-in on 127.0.0.1: SCPI port {unit.ScpiPort}, bridge port {unit.BridgePort} ({bridge}). Ctrl+C stops it.");
await Task.Delay(Timeout.Infinite);
