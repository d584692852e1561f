namespace FenveTix.Entities
{
    /// <summary>
    /// Merges the findings of its input plugins into one finding with OutputPluginId, and may
    /// rewrite its texts with TextRewrite.
    /// </summary>
    public class Transform
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public string OutputPluginId { get; set; }
        public bool OutputPluginIdIsNew { get; set; }
        public bool IsTemporary { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public List<TransformInput> Inputs { get; set; } = new List<TransformInput>();
        public int? TextRewriteId { get; set; }
        public TransformTextRewrite TextRewrite { get; set; }
        public ICollection<Project> Projects { get; set; } = new List<Project>();
    }

    public class TransformInput
    {
        public int Id { get; set; }
        public string PluginId { get; set; }
        public bool IsRequired { get; set; }
        public int TransformId { get; set; }
        public Transform Transform { get; set; }
    }

    /// <summary>
    /// The texts a transform writes onto its output finding. Each property that is set replaces
    /// the finding's property of the same name (TransformTextRewriteService).
    /// </summary>
    public class TransformTextRewrite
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

    public enum ProjectTransformLogType { Debug, Info, Success, Warning, Error }

    public enum ProjectTransformRunStage { Start, FilterHosts, PrepareTarget, Merge, TextRewrite }

    public class ProjectTransformLog
    {
        public int Id { get; set; }
        public Guid RunId { get; set; }
        public int TransformId { get; set; }
        public Transform Transform { get; set; }
        public int ProjectId { get; set; }
        public Project Project { get; set; }
        public ProjectTransformLogType LogType { get; set; }
        public ProjectTransformRunStage RunStage { get; set; }
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// Shape of a transform's merge step for AutoMapper; it is not stored.
    /// </summary>
    public class Merge
    {
    }
}
