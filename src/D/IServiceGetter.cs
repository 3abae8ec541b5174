/*
 * Contract for asynchronously obtaining an AudioService instance through a Task.
 */
using System.Threading.Tasks;

namespace Music.D
{
    public interface IServiceGetter
    {
        Task<AudioService> GetService();
    }
}
