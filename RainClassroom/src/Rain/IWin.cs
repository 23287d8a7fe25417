namespace Rain
{
    /// <summary>
    /// Marks the classroom overlay controls.
    /// </summary>
    public interface IWin
    {
    }
}
