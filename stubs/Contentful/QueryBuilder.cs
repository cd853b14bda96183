// Stand-in for Contentful.Core.Search.QueryBuilder<T>: the fluent query the project builds for
// GetEntries (content type and link include depth).
namespace Contentful.Core.Search
{
    public class QueryBuilder<T>
    {
        public string ContentTypeId { get; private set; }

        /// <summary>
        /// How many levels of linked entries GetEntries resolves.
        /// </summary>
        public int IncludeLevels { get; private set; }

        public QueryBuilder<T> ContentTypeIs(string contentTypeId)
        {
            ContentTypeId = contentTypeId;
            return this;
        }

        public QueryBuilder<T> Include(int levels)
        {
            IncludeLevels = levels;
            return this;
        }
    }
}
