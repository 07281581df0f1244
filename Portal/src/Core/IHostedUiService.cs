/*
 * Contract for UI-bound services that the host starts and stops, with no arguments or results.
 */
namespace Portal.Core
{
    public interface IHostedUiService
    {
        public void Start();
        public void Stop();
    }
}
