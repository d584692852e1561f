/*
 * Holds one release entry: version, release date text, change items and optional description.
 */
namespace ServiceLayer.Updater;

public class AvailableVersion
{
    public int Id { get; set; }
    public string Version { get; set; }
    public string ReleaseDate { get; set; } 
    public List<ChangeItem> Changes { get; set; }
    public string? Description { get; set; }
}
