using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Pbr.Core;

namespace Pbr.Core.Tests;

/// <summary>
/// The router stand-in that tests/run.sh makes: a private network namespace whose kernel answers
/// echo requests to the two trigger addresses. Ping tests call Settings() first, which fails at
/// once outside that namespace, so no ping ever leaves it.
/// </summary>
internal static class RouterStandIn
{
    public const string Enable = "198.51.100.1";
    public const string Disable = "198.51.100.2";
    public const string Silent = "198.51.100.9";
    public const string NoRoute = "203.0.113.1";

    /// <summary>The stand-in's settings, unchecked: only for transports that send nothing.</summary>
    public static readonly ClientSettings Unchecked = new()
    {
        EnableTriggerIp = Enable,
        DisableTriggerIp = Disable,
        TimeoutMs = 200,
        Attempts = 2,
        RetryDelayMs = 0
    };

    public static ClientSettings Settings()
    {
        var local = NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Select(a => a.Address.ToString())
            .ToList();
        if (!local.Contains(Enable) || !local.Contains(Disable))
            throw new InvalidOperationException(
                $"{Enable} and {Disable} are not on a local interface: run the tests with tests/run.sh.");
        return Unchecked;
    }
}

/// <summary>Counts the sends that reach the transport, and throws the given error instead of sending.</summary>
internal sealed class CountingTransport(IEchoTransport? inner, Exception? error = null) : IEchoTransport
{
    public int Sends { get; private set; }

    public Task<EchoResult> SendAsync(string address, int timeoutMs, CancellationToken cancellationToken)
    {
        Sends++;
        if (error != null) throw error;
        return inner!.SendAsync(address, timeoutMs, cancellationToken);
    }
}
