namespace CaldaTra.Engine.Referencing
{
}
