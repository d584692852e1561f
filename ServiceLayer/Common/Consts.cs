namespace ServiceLayer.Common;

public static class Consts
{
    /// <summary>
    /// The most characters a text box of the text-rewrite partial takes.
    /// </summary>
    public const int TEXT_MAX_LENGTH = 4000;
}
