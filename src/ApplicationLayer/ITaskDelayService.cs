/*
 * Abstracts an awaitable, cancellable millisecond delay behind an interface.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Jalmenex.STEditor.ApplicationLayer
{
    public interface ITaskDelayService
    {
        Task Delay(int ms, CancellationToken token = default);
    }
}
