// Stand-in for Contentful.Core.Models.ContentfulCollection<T>, the list of entries a query
// returns; the project only enumerates it.
using System.Collections;

namespace Contentful.Core.Models
{
    public class ContentfulCollection<T> : IEnumerable<T>
    {
        List<T> items;

        public ContentfulCollection(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
