namespace Evvavan.Model.Project
{
    /// <summary>
    /// How an item differs between compared project states.
    /// </summary>
    public enum ComparisonResult
    {
        New,
        Missing,
        Modified
    }
}
