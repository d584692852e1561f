namespace FenveTix.Entities
{
    /// <summary>
    /// A version read from the changelog of the update server.
    /// </summary>
    public class AvailableUpdate
    {
        public int Id { get; set; }
        public string Version { get; set; }
        public string ReleaseDate { get; set; }
        public string Text { get; set; }
    }
}
