/*
 * Holds the trigger echo addresses and the timing settings, and rejects unusable values in
 * Validate, which TriggerService calls when it is constructed. Each setting has a default and can
 * be set only at initialization.
 */
using System;
using System.Net;
using System.Net.Sockets;
namespace Pbr.Core;
public sealed record ClientSettings
{ public string EnableTriggerIp { get; init; }="10.10.10.10"; public string DisableTriggerIp { get; init; }="11.11.11.11";
 public int TimeoutMs { get; init; }=1500; public int Attempts { get; init; }=3; public int RetryDelayMs { get; init; }=300; public int DisconnectGraceMs { get; init; }=1200;
 public void Validate() { ValidateAddress(EnableTriggerIp,nameof(EnableTriggerIp)); ValidateAddress(DisableTriggerIp,nameof(DisableTriggerIp));
  // Parsed addresses are compared rather than strings, so the same address written in two forms is
  // also caught.
  if(IPAddress.Parse(EnableTriggerIp).Equals(IPAddress.Parse(DisableTriggerIp))) throw new ArgumentException("Connect and disconnect IPs must differ.");
  if(TimeoutMs is < 100 or>10000 || Attempts is < 1 or>5 || RetryDelayMs is < 0 or>3000 || DisconnectGraceMs is < 0 or>10000) throw new ArgumentException("Invalid timeout, retry count, or delay in appsettings.json."); }
 static void ValidateAddress(string value,string name) { if(!IPAddress.TryParse(value,out var parsed)||parsed.AddressFamily!=AddressFamily.InterNetwork) throw new ArgumentException($"{name} must be a literal IPv4 address.");
  var b=parsed.GetAddressBytes(); if(b[0]==0||b[0]==127||b[0]>=224||parsed.Equals(IPAddress.Any)) throw new ArgumentException($"{name} must be a unicast, non-loopback IPv4 address."); }
}
