/*
 * Tests shared helpers: gateway URL normalizing, redaction of the destination token and a secret
 * in log text, clearing of app-protection usage bits that were sent, and the constant fields of
 * the telemetry event. An in-memory store replaces the persisted usage value so reads, writes and
 * write failures can be controlled.
 */
using Shared;

namespace LaunchProgressNotification.Tests;

public class SharedRulesTests
{
    /// <summary>
    /// Counts writes and can throw on write, so tests can tell a skipped write from a failed one.
    /// </summary>
    private sealed class InMemoryUsageStore : ILasAppProtectionUsageStore
    {
        public long? Value;
        public int Writes;
        public bool FailWrites;

        public long? Read() => Value;

        public void Write(long value)
        {
            if (FailWrites)
            {
                throw new InvalidOperationException("not writable");
            }

            Writes++;
            Value = value;
        }
    }

    [Fact]
    public void GatewayUrl_Normalize()
    {
        Assert.Equal(string.Empty, LasGatewayUrl.Normalize("  "));
        Assert.Equal("https://gateway.example.com", LasGatewayUrl.Normalize(" gateway.example.com "));
        Assert.Equal("HTTP://gateway.example.com", LasGatewayUrl.Normalize("HTTP://gateway.example.com "));
    }

    [Fact]
    public void Redact_CutsTheDestinationTokenAndTheSecret()
    {
        var logger = new LasRedactingLoggerDelegate(null, "sta-secret");

        // The label matches regardless of case and is written as "Destination:"; the token after
        // it and every occurrence of the secret become "<redacted>".
        Assert.Equal("connect Destination: <redacted> ticket <redacted> done",
            logger.Redact("connect destination:  https://gw.example.com ticket sta-secret done"));
        // An empty secret redacts nothing apart from a destination label.
        Assert.Equal("ticket sta-secret", new LasRedactingLoggerDelegate(null, string.Empty).Redact("ticket sta-secret"));
        // A secret with whitespace in it, right after the label, is cut whole.
        Assert.Equal("Destination: <redacted> done",
            new LasRedactingLoggerDelegate(null, "sta secret").Redact("Destination: sta secret done"));
    }

    [Fact]
    public void ClearConsumedBits_ClearsOnlyTheSentBitsAndKeepsBitsSetLater()
    {
        // 0b0011 was sent; 0b1000 was set after that snapshot was read.
        var store = new InMemoryUsageStore { Value = 0b1011 };

        // The store holds 0b1011; clearing the sent bits gives 0b1011 & ~0b0011 = 0b1000.
        Assert.True(new LasAppProtectionUsage(store).ClearConsumedBits(0b0011));

        Assert.Equal(0b1000, store.Value);
    }

    [Fact]
    public void ClearConsumedBits_WritesNothingWhenNoSentBitIsSet_AndFailsWhenTheWriteThrows()
    {
        var unchanged = new InMemoryUsageStore { Value = 0b0100 };
        // 0b0100 shares no bit with 0b0011, so nothing is written, yet the call still reports
        // success.
        Assert.True(new LasAppProtectionUsage(unchanged).ClearConsumedBits(0b0011));
        Assert.Equal(0, unchanged.Writes);

        var failing = new InMemoryUsageStore { Value = 0b0001, FailWrites = true };
        // A throwing write is caught and reported as false rather than propagating.
        Assert.False(new LasAppProtectionUsage(failing).ClearConsumedBits(0b0001));
    }

    [Fact]
    public void BuildEvent_CarriesTheConstantsAndLeavesZeroFieldsUnset()
    {
        // A usage of 0 leaves the field null instead of sending zero.
        var withUsage = LasTelemetryParamsBuilder.BuildEvent(0b101);
        var withoutUsage = LasTelemetryParamsBuilder.BuildEvent(0);

        Assert.Equal(("ClientConfiguration", "1.0", "ObrotroReceiver"), (withUsage.Type, withUsage.Version, withUsage.Product));
        Assert.Equal(0b101, withUsage.Payload.AppProtectionUsage);
        Assert.Null(withoutUsage.Payload.AppProtectionUsage);
        // No vendor or management is found on this machine, so both bitmasks stay unset.
        Assert.Null(withoutUsage.Payload.Capabilities);
        Assert.Null(withoutUsage.Payload.DeviceManagementMetadata);
        // Each event gets its own Id, even when built back to back.
        Assert.NotEqual(withUsage.Id, withoutUsage.Id);
    }
}
