// Stand-in for the ZALNOREL unit ("TriggerBox Lite") and the serial device behind its UART
// bridge, for runs and tests on loopback only. It keeps the state that the programs set and
// query and answers from it; OUTn is wired to INn.
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalnorelDevice;

public sealed class ZalnorelUnit : IDisposable
{
    private readonly object sync = new object();
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private readonly Random random = new Random();
    private readonly List<TcpClient> clients = new List<TcpClient>();
    private readonly TcpListener scpiListener;
    private readonly TcpListener bridgeListener;
    private readonly bool voltmeter;

    private string ipAddress, gateway, netmask;
    private string[] usart, spi;
    private readonly Dictionary<int, bool> armedInputs = new Dictionary<int, bool>();
    private readonly Queue<string> caughtEvents = new Queue<string>();
    private int triggerCount = 1;

    /// <param name="bridgeDevice">"echo" (sends every byte back) or "voltmeter".</param>
    public ZalnorelUnit(int scpiPort = 5025, int bridgePort = 5027, string bridgeDevice = "echo")
    {
        if (bridgeDevice != "echo" && bridgeDevice != "voltmeter")
            throw new ArgumentException("Bridge device must be echo or voltmeter.");
        voltmeter = bridgeDevice == "voltmeter";
        scpiListener = new TcpListener(IPAddress.Loopback, scpiPort);
        bridgeListener = new TcpListener(IPAddress.Loopback, bridgePort);
        Reset();
    }

    public int ScpiPort => ((IPEndPoint)scpiListener.LocalEndpoint).Port;
    public int BridgePort => ((IPEndPoint)bridgeListener.LocalEndpoint).Port;

    public void Start()
    {
        scpiListener.Start();
        bridgeListener.Start();
        StartThread(() => AcceptLoop(scpiListener, ServeScpi));
        StartThread(() => AcceptLoop(bridgeListener, voltmeter ? ServeVoltmeter : ServeEcho));
    }

    /// <summary>
    /// Stops listening and drops every connection, as a unit that is switched off.
    /// </summary>
    public void Dispose()
    {
        scpiListener.Stop();
        bridgeListener.Stop();
        lock (sync)
        {
            foreach (TcpClient client in clients)
                client.Close();
            clients.Clear();
        }
    }

    private void Reset()
    {
        ipAddress = "192.168.1.10";
        gateway = "192.168.1.1";
        netmask = "255.255.255.0";
        usart = new[] { "1", "9600", "1", "NONE" };
        spi = new[] { "0", "1000000" };
        armedInputs.Clear();
        caughtEvents.Clear();
    }

    /// <summary>
    /// Every listener and client gets a thread of its own: the callers block on their replies,
    /// and in-process they may hold the thread pool.
    /// </summary>
    private static void StartThread(ThreadStart work)
    {
        new Thread(work) { IsBackground = true }.Start();
    }

    private void AcceptLoop(TcpListener listener, Action<NetworkStream> serve)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return;
            }
            lock (sync)
                clients.Add(client);
            StartThread(() => Serve(client, serve));
        }
    }

    private void Serve(TcpClient client, Action<NetworkStream> serve)
    {
        try
        {
            serve(client.GetStream());
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
        {
        }
        finally
        {
            lock (sync)
                clients.Remove(client);
            client.Close();
        }
    }

    /// <summary>
    /// Reads text and answers each complete piece (the pieces end at any of the terminators):
    /// a reply that is not null goes back with CR LF.
    /// </summary>
    private void AnswerPieces(NetworkStream stream, string terminators, Func<string, string> answer)
    {
        byte[] buffer = new byte[1024];
        StringBuilder piece = new StringBuilder();
        int count;
        while ((count = stream.Read(buffer)) > 0)
        {
            foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
            {
                if (terminators.IndexOf(c) < 0)
                {
                    piece.Append(c);
                    continue;
                }
                string text = piece.ToString().Trim();
                piece.Clear();
                if (text.Length == 0)
                    continue;
                string reply;
                lock (sync)
                    reply = answer(text);
                if (reply != null)
                    stream.Write(Encoding.ASCII.GetBytes(reply + "\r\n"));
            }
        }
    }

    /// <summary>
    /// SCPI commands end with ';' and LF CR; queries are answered.
    /// </summary>
    private void ServeScpi(NetworkStream stream)
    {
        AnswerPieces(stream, ";\n\r", Execute);
    }

    private string Execute(string command)
    {
        int space = command.IndexOf(' ');
        string header = (space < 0 ? command : command.Substring(0, space)).ToUpperInvariant();
        string[] args = space < 0 ? new string[0] : command.Substring(space + 1).Split(',').Select(a => a.Trim()).ToArray();
        switch (header)
        {
            case "TIME:VALUE?": return clock.Elapsed.TotalSeconds.ToString("0.000000", CultureInfo.InvariantCulture);
            case "TIME:SYNCHRONIZED?": return "MASTER";
            case "LAN:IPADDRESS": ipAddress = string.Join(".", args); return null;
            case "LAN:GATEWAY": gateway = string.Join(".", args); return null;
            case "LAN:NETMASK": netmask = string.Join(".", args); return null;
            case "LAN:GATEWAY?": return gateway;
            case "LAN:NETMASK?": return netmask;
            case "*RST": Reset(); return null;
            case "BRIDGE:USART:CONF": Array.Copy(args, usart, Math.Min(args.Length, usart.Length)); return null;
            case "BRIDGE:SPI:CONF": Array.Copy(args, spi, Math.Min(args.Length, spi.Length)); return null;
            case "BRIDGE:USART:CONF?": return $"Enabled: {usart[0]}, Baudrate: {usart[1]}, Stop bits: {usart[2]}, Parity: {usart[3]}";
            case "BRIDGE:SPI:CONF?": return $"Enabled: {spi[0]}, Baudrate: {spi[1]}";
            case "SIGNAL:IN:DATA?": return caughtEvents.Count > 0 ? caughtEvents.Dequeue() : "NONE";
            case "*ESR?": return "0";
        }
        Match input = Regex.Match(header, "^SIGNAL:IN([12]):(EVENT|DISABLE)$");
        if (input.Success)
        {
            int n = int.Parse(input.Groups[1].Value);
            if (input.Groups[2].Value == "EVENT")
                armedInputs[n] = args.Length > 1 && args[1] == "1";
            else
                armedInputs.Remove(n);
            return null;
        }
        Match output = Regex.Match(header, "^SIGNAL:OUT([123]):EVENT$");
        if (output.Success && args.Length > 1)
            Fire(int.Parse(output.Groups[1].Value), args);
        // Other commands (OUTn:DISable, PPS and IRIG-B, *SRE, *ESE) are taken with no effect here.
        return null;
    }

    /// <summary>
    /// An event "s,ns,type,slope,..." on OUTn is caught by INn when it is armed; a single capture
    /// disarms it.
    /// </summary>
    private void Fire(int n, string[] args)
    {
        if (!armedInputs.TryGetValue(n, out bool single))
            return;
        long.TryParse(args[0], out long seconds);
        long.TryParse(args[1], out long nanoseconds);
        string edge = args.Any(a => a.StartsWith("NEG", StringComparison.OrdinalIgnoreCase)) ? "NEG" : "POS";
        caughtEvents.Enqueue($"{n},{edge},{seconds}.{nanoseconds:D9}");
        if (single)
            armedInputs.Remove(n);
    }

    private static void ServeEcho(NetworkStream stream)
    {
        byte[] buffer = new byte[1024];
        int count;
        while ((count = stream.Read(buffer)) > 0)
            stream.Write(buffer, 0, count);
    }

    /// <summary>
    /// The voltmeter takes LF-ended lines, keeps TRIG:COUNT and answers FETCH? with that many
    /// readings.
    /// </summary>
    private void ServeVoltmeter(NetworkStream stream)
    {
        AnswerPieces(stream, "\n", line =>
        {
            string command = line.ToUpperInvariant();
            if (command == "*RST")
                triggerCount = 1;
            else if (command.StartsWith("TRIG:COUNT "))
                triggerCount = int.Parse(command.Substring(11));
            else if (command == "FETCH?")
                return string.Join(",", Enumerable.Range(0, triggerCount).Select(i =>
                    (Math.Sin(i / 10.0) + random.NextDouble() / 100).ToString("+0.000000E+00;-0.000000E+00", CultureInfo.InvariantCulture)));
            return null;
        });
    }
}
