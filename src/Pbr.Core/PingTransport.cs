/*
 * Sends one ICMP echo through the system Ping class and turns the reply into an EchoResult.
 */
using System; using System.Net; using System.Net.NetworkInformation; using System.Threading; using System.Threading.Tasks;
namespace Pbr.Core;
public sealed class PingTransport : IEchoTransport {
 public async Task<EchoResult> SendAsync(string address,int timeoutMs,CancellationToken cancellationToken) {
  using var ping=new Ping(); var target=IPAddress.Parse(address);
  // Sends an empty payload with null options, so the ping uses its default options.
  var reply=await ping.SendPingAsync(target,TimeSpan.FromMilliseconds(timeoutMs),Array.Empty<byte>(),null,cancellationToken).ConfigureAwait(false);
  // Success also requires the reply to come from the target itself; otherwise Detail still holds
  // the status name.
  return new EchoResult(reply.Status==IPStatus.Success&&target.Equals(reply.Address),reply.RoundtripTime,reply.Status.ToString());
 }
}
