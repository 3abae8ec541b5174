/*
 * Contract exposing the current query text and an asynchronous reload for a new query.
 */
using System.Threading.Tasks;

namespace Music.D
{
    public interface ISearchFragment
    {
        string Query { get; }
        Task Reload(string query);
    }
}
