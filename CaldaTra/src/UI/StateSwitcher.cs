using CaldaTra.Structures.DataCaching;

namespace CaldaTra.UI
{
}
