namespace App.Navigation
{
    /// <summary>
    /// A reason why the installation did not succeed
    /// </summary>
    public class InstallationIssue
    {
        public string Title { get; set; }

        public string Description { get; set; }
    }
}
