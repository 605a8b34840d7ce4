/*
 * Checks the rules that ClientSettings.Validate enforces. The defaults and both ends of every
 * timing range must pass, while each Invalid entry breaks one rule and must throw
 * ArgumentException. TriggerService must refuse invalid settings before it sends anything. The
 * shipped appsettings.json must deserialize to exactly the defaults.
 */
using System;
using System.IO;
using System.Text.Json;
using Pbr.Core;
using Xunit;

namespace Pbr.Core.Tests;

public class ClientSettingsTests
{
    [Fact]
    public void DefaultsAndTimingBoundsPass()
    {
        new ClientSettings().Validate();
        // The lowest accepted values are TimeoutMs 100, Attempts 1 and both delays 0.
        new ClientSettings { TimeoutMs = 100, Attempts = 1, RetryDelayMs = 0, DisconnectGraceMs = 0 }.Validate();
        // The highest accepted values are TimeoutMs 10000, Attempts 5, RetryDelayMs 3000 and
        // DisconnectGraceMs 10000. Invalid steps one past each end, for example TimeoutMs 99 and
        // 10001.
        new ClientSettings { TimeoutMs = 10000, Attempts = 5, RetryDelayMs = 3000, DisconnectGraceMs = 10000 }.Validate();
    }

    /// <summary>
    /// Each entry changes a single field from the defaults, so a throw can only come from that
    /// field's rule.
    /// </summary>
    public static TheoryData<ClientSettings> Invalid => new()
    {
        new ClientSettings { EnableTriggerIp = "router.lan" },
        new ClientSettings { DisableTriggerIp = "2001:db8::1" },
        new ClientSettings { EnableTriggerIp = "127.0.0.1" },
        new ClientSettings { DisableTriggerIp = "0.1.2.3" },
        new ClientSettings { EnableTriggerIp = "224.0.0.1" },
        new ClientSettings { DisableTriggerIp = "240.0.0.1" },
        new ClientSettings { DisableTriggerIp = "10.10.10.10" },
        new ClientSettings { TimeoutMs = 99 },
        new ClientSettings { TimeoutMs = 10001 },
        new ClientSettings { Attempts = 0 },
        new ClientSettings { Attempts = 6 },
        new ClientSettings { RetryDelayMs = -1 },
        new ClientSettings { RetryDelayMs = 3001 },
        new ClientSettings { DisconnectGraceMs = -1 },
        new ClientSettings { DisconnectGraceMs = 10001 },
    };

    [Theory]
    [MemberData(nameof(Invalid))]
    public void EachRuleRejects(ClientSettings settings)
    {
        // Assert.Throws needs exactly ArgumentException, so a subclass such as
        // ArgumentOutOfRangeException fails the test.
        Assert.Throws<ArgumentException>(settings.Validate);
    }

    [Fact]
    public void TriggerServiceRefusesInvalidSettingsBeforeSending()
    {
        var transport = new CountingTransport(new PingTransport());

        Assert.Throws<ArgumentException>(() => new TriggerService(new ClientSettings { Attempts = 0 }, transport));
        // A count of zero proves the constructor threw before any send reached the transport.
        Assert.Equal(0, transport.Sends);
    }

    [Fact]
    public void ShippedSettingsFileValidates()
    {
        // Read as App.OnStartup reads it: beside the program, with default serializer options.
        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(path))!;

        settings.Validate();
        // ClientSettings supports with-expressions, so this uses record value equality. A changed
        // default or a changed file value on its own fails the test.
        Assert.Equal(new ClientSettings(), settings);
    }
}
