namespace GARTATRO
{
    /// <summary>
    /// GlobalActions' second name for LS.Enums: the same nested types.
    /// </summary>
    public class Enums : LS.Enums
    {
    }
}
