using AutoMapper;
using ServiceLayer.CombinedClasses;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;

namespace ServiceLayer;

/// <summary>
/// The text rewrites as the transform pages ask for them, answered in-process by the text rewrite
/// service.
/// </summary>
public class TextRewritePageService
{
    private readonly ITransformTextRewriteService _textRewriteService;
    private readonly IMapper _mapper;

    public TextRewritePageService(ITransformTextRewriteService textRewriteService, IMapper mapper)
    {
        _textRewriteService = textRewriteService;
        _mapper = mapper;
    }

    /// <summary>
    /// Null when no text rewrite has the id (a null source maps to null).
    /// </summary>
    public async Task<TransformTextRewriteDtoEdit> GetTransformTextRewrite(int id)
    {
        return _mapper.Map<TransformTextRewriteDtoEdit>(await _textRewriteService.GetAsync(id));
    }

    /// <summary>
    /// False when no text rewrite has the id.
    /// </summary>
    public Task<bool> DeleteTransformTextRewrite(int id)
    {
        return _textRewriteService.DeleteAsync(new TransformTextRewriteDto { Id = id });
    }
}
