/*
 * Outcome of one echo: success flag, round-trip milliseconds, status text.
 */
namespace Pbr.Core;
public sealed record EchoResult(bool Success,long RoundtripMs,string Detail);
