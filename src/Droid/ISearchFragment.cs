/*
 * Contract for search fragments exposing their current query and reloading with another.
 */
using System.Threading.Tasks;

namespace Music.Droid
{
    public interface ISearchFragment
    {
        Query Query { get; }

        Task Reload(Query query);
    }
}
