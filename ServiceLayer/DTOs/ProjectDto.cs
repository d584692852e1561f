/*
 * A project as pages show and edit it. Name is the only required field, so an empty name fails
 * model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace ServiceLayer.DTOs;

public class ProjectDto
{
    public int Id { get; set; }
    [Required] public string Name { get; set; }
    public string Description { get; set; }
    public string Notes { get; set; }
    public string Status { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
}
