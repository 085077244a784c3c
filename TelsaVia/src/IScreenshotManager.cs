/*
 * Declares an asynchronous capture whose result comes back as a byte array.
 */
using System.Threading.Tasks;

namespace TelsaVia
{
    public interface IScreenshotManager
    {
        Task<byte[]> CaptureAsync();
    }
}
