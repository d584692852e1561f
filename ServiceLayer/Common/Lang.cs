namespace ServiceLayer.Common;

/// <summary>
/// Texts of the text-rewrite partial, as plain constants: the site shows one language.
/// </summary>
public static class Lang
{
    public const string CHECK = "Check!";
    public const string PLZ_CHECK_EXAMPLES_BEFORE_DO_THIS_ACTION = "Please check the examples before doing this action.";
    public const string TEXT = "Text";
    public const string ENTER_WE_SITE_CODE = "Enter the WE site code";
    public const string BTN_REWRITE_TEXT = "Rewrite text";
    public const string TEXT_AFTER_TRANSFORM = "Text after transform";
}
