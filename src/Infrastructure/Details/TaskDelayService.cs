/*
 * Exposes Task.Delay behind an interface; the task completes after ms milliseconds or is canceled
 * through token.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.STEditor.ApplicationLayer;

namespace Jalmenex.STEditor.Infrastructure.Details
{
  public class TaskDelayService : ITaskDelayService
  {
    public Task Delay(int ms, CancellationToken token) => Task.Delay(ms, token);
  }
}
