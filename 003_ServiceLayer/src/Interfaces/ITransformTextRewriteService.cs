using FenveTix.Entities;

namespace ServiceLayer.Interfaces;

public interface ITransformTextRewriteService
{
    bool ApplyTextRewriteToVulnerability(TransformTextRewrite textRewrite, Vulnerability vulnerability);
}
