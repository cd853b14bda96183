namespace CaldaTra.Structures
{
}
