using ServiceLayer.DTOs;

namespace ServiceLayer.CombinedClasses;

/// <summary>
/// A text rewrite as the text-rewrite pages show it: the rewrite itself, or a view of one
/// (TransformTextRewrite) with the partial's text fields and whether it is edited or added.
/// </summary>
public class TransformTextRewriteDtoEdit : TransformTextRewriteDto
{
    public TransformTextRewriteDtoEdit TransformTextRewrite { get; set; }
    public bool IsEdit { get; set; }
    public bool IsAdd { get; set; }
    public string Text { get; set; }
    public string WeTransformCode { get; set; }
    public string AfterTransform { get; set; }
}
