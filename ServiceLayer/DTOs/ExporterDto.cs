namespace ServiceLayer.DTOs;

public class ExporterDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string Description { get; set; }
    public string HelpText { get; set; }
    /// <summary>
    /// The users who marked this exporter as a favourite.
    /// </summary>
    public List<UserDto> MadeFavoriteByUsers { get; set; }
}
