/*
 * Sends the enable or disable trigger echo with retries and reports either the attempt that
 * succeeded or the last failure detail.
 */
using System; using System.Net.NetworkInformation; using System.Net.Sockets; using System.Threading; using System.Threading.Tasks;
namespace Pbr.Core;
public sealed record TriggerResult(bool Acknowledged,string Address,int Attempts,long RoundtripMs,string Detail);
public sealed class TriggerService {
 readonly ClientSettings _settings; readonly IEchoTransport _transport;
 /// <summary>
 /// Validation runs here, so invalid settings throw before a service exists.
 /// </summary>
 public TriggerService(ClientSettings settings,IEchoTransport transport) { settings.Validate(); _settings=settings; _transport=transport; }
 public async Task<TriggerResult> SendAsync(bool enable,CancellationToken cancellationToken=default) {
  var address=enable?_settings.EnableTriggerIp:_settings.DisableTriggerIp; var detail="No echo reply.";
  for(var attempt=1;attempt<=_settings.Attempts;attempt++) { cancellationToken.ThrowIfCancellationRequested();
   // Only ping and socket errors are caught and retried, using the inner exception's message when
   // there is one; other exceptions and cancellation reach the caller.
   try { var result=await _transport.SendAsync(address,_settings.TimeoutMs,cancellationToken).ConfigureAwait(false);
    if(result.Success) return new TriggerResult(true,address,attempt,result.RoundtripMs,"ICMP acknowledged."); detail=result.Detail;
   } catch(Exception ex) when(ex is PingException or SocketException) { detail=ex.InnerException?.Message??ex.Message; }
   // Waits only between attempts: 3 attempts with a 300 ms delay give two waits, 600 ms in total.
   if(attempt<_settings.Attempts) await Task.Delay(_settings.RetryDelayMs,cancellationToken).ConfigureAwait(false); }
  // A failure reports every attempt used, a zero round trip and the last detail.
  return new TriggerResult(false,address,_settings.Attempts,0,detail); }
}
