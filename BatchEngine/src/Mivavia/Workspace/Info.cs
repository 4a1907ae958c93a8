namespace Mivavia.Workspace
{
    /// <summary>
    /// Describes one folder made in the workspace.
    /// </summary>
    public class Info
    {
        public string Path { get; set; }
    }
}
