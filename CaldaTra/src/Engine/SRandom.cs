namespace CaldaTra.Engine
{
    /// <summary>
    /// The engine's random number source, the one type SerializableSRandom stands for when a
    /// random state is saved.
    /// </summary>
    public class SRandom : System.Random
    {
    }
}
