namespace VucemDLL
{
    /// <summary>
    /// Holds no members; nothing in the shown code refers to it.
    /// </summary>
    public class Class1
    {
    }
}
