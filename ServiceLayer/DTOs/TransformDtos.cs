/*
 * Carries transform data. A transform names an output plugin, lists its input plugins and may
 * point to a text rewrite. Log entries record, for one run against one project, the transform, the
 * stage, the kind of entry and a message.
 */
using FenveTix.Entities;

namespace ServiceLayer.DTOs;

public class TransformDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Notes { get; set; }
    public string OutputPluginId { get; set; }
    /// <summary>
    /// A flag kept alongside OutputPluginId.
    /// </summary>
    public bool OutputPluginIdIsNew { get; set; }
    public bool IsTemporary { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    /// <summary>
    /// Starts as an empty list, so Inputs on a new instance is never null.
    /// </summary>
    public List<TransformInputDto> Inputs { get; set; } = new List<TransformInputDto>();
    /// <summary>
    /// Null means the transform has no text rewrite. TextRewrite holds the rewrite's details when
    /// it is filled in.
    /// </summary>
    public int? TextRewriteId { get; set; }
    public TransformTextRewriteDto TextRewrite { get; set; }
}

public class TransformInputDto
{
    public int Id { get; set; }
    public string PluginId { get; set; }
    public bool IsRequired { get; set; }
    /// <summary>
    /// Links the input back to the transform that owns it.
    /// </summary>
    public int TransformId { get; set; }
}

public class TransformTextRewriteDto
{
    public int Id { get; set; }
    public string TextRewriteDescription { get; set; }
    public string TextRewriteNotes { get; set; }
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    public string PluginName { get; set; }
    public string Synopsis { get; set; }
    public string Description { get; set; }
    public string Solution { get; set; }
}

public class ProjectTransformLogDto
{
    public int Id { get; set; }
    /// <summary>
    /// The entries of one run share this Guid. TransformId and ProjectId say which transform ran
    /// against which project.
    /// </summary>
    public Guid RunId { get; set; }
    public int TransformId { get; set; }
    public string TransformName { get; set; }
    public int ProjectId { get; set; }
    public ProjectTransformLogType LogType { get; set; }
    public ProjectTransformRunStage RunStage { get; set; }
    public string Message { get; set; }
    public DateTime TimeStamp { get; set; }
}

public class MergeDto
{
}
