using System.Threading;

namespace CardManager.Services
{
    /// <summary>
    /// The semaphore that lets one web call at a time through RestService.
    /// </summary>
    public class SafeSemaphore : SemaphoreSlim
    {
        public SafeSemaphore(int initialCount, int maxCount) : base(initialCount, maxCount)
        {
        }
    }
}
