/*
 * Tests how TriggerService.SendAsync retries and what it reports. SendAsync(true) targets
 * EnableTriggerIp and SendAsync(false) targets DisableTriggerIp. Real pings go through
 * PingTransport, and those tests first call RouterStandIn.Settings(), which throws unless both
 * trigger addresses are on a local interface. The other tests use Unchecked settings with a
 * CountingTransport that throws a chosen error instead of sending. Timeouts and socket failures
 * are retried up to Attempts, other exceptions reach the caller after one send, and a cancelled
 * token stops the call before any send.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Pbr.Core;
using Xunit;

namespace Pbr.Core.Tests;

public class TriggerServiceTests
{
    [Theory]
    [InlineData(true, RouterStandIn.Enable)]
    [InlineData(false, RouterStandIn.Disable)]
    public async Task ConnectAndDisconnectAreAcknowledgedAtTheFirstAttempt(bool enable, string address)
    {
        var service = new TriggerService(RouterStandIn.Settings(), new PingTransport());

        var result = await service.SendAsync(enable);

        Assert.True(result.Acknowledged, result.Detail);
        Assert.Equal(address, result.Address);
        // Attempts reports the sends used, so 1 means the first ping got a reply with no retry.
        Assert.Equal(1, result.Attempts);
    }

    [Fact]
    public async Task NoReplyIsUnacknowledgedAfterEveryAttempt()
    {
        // The copy keeps Attempts 2 and points enable at an address that never replies, so both
        // sends time out.
        var settings = RouterStandIn.Settings() with { EnableTriggerIp = RouterStandIn.Silent };
        var transport = new CountingTransport(new PingTransport());

        var result = await new TriggerService(settings, transport).SendAsync(true);

        Assert.False(result.Acknowledged);
        Assert.Equal(2, transport.Sends);
        Assert.Equal(nameof(IPStatus.TimedOut), result.Detail);
    }

    [Fact]
    public async Task PingExceptionIsRetriedWithItsInnerMessageAsDetail()
    {
        // The comparison is by prefix, so any text after the socket error message is not checked.
        var settings = RouterStandIn.Settings() with { DisableTriggerIp = RouterStandIn.NoRoute };
        var transport = new CountingTransport(new PingTransport());

        var result = await new TriggerService(settings, transport).SendAsync(false);

        Assert.False(result.Acknowledged);
        Assert.Equal(2, transport.Sends);
        Assert.StartsWith(new SocketException((int)SocketError.NetworkUnreachable).Message, result.Detail);
    }

    [Fact]
    public async Task SocketExceptionIsRetriedAndOtherExceptionsReachTheCaller()
    {
        var settings = RouterStandIn.Unchecked;
        // The inner transport is null because the error is thrown before it would be used.
        var socketError = new CountingTransport(null, new SocketException((int)SocketError.HostUnreachable));
        var otherError = new CountingTransport(null, new InvalidOperationException("broken"));

        var result = await new TriggerService(settings, socketError).SendAsync(true);
        await Assert.ThrowsAsync<InvalidOperationException>(() => new TriggerService(settings, otherError).SendAsync(true));

        // Both attempts fail with the socket error, and Detail holds exactly its message.
        Assert.Equal(settings.Attempts, socketError.Sends);
        Assert.Equal(new SocketException((int)SocketError.HostUnreachable).Message, result.Detail);
        // An error that is not a socket error is not retried.
        Assert.Equal(1, otherError.Sends);
    }

    [Fact]
    public async Task CancelledTokenStopsTheSends()
    {
        // If this transport were reached, the test would see InvalidOperationException instead of
        // a cancellation. ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
        var transport = new CountingTransport(null, new InvalidOperationException("sent"));

        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => new TriggerService(RouterStandIn.Unchecked, transport).SendAsync(true, new CancellationToken(true)));

        Assert.Equal(0, transport.Sends);
    }
}
