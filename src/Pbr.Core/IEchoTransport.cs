/*
 * Sends one echo, so TriggerService can use any echo mechanism.
 */
using System.Threading;
using System.Threading.Tasks;
namespace Pbr.Core;
public interface IEchoTransport { Task<EchoResult> SendAsync(string address,int timeoutMs,CancellationToken cancellationToken); }
