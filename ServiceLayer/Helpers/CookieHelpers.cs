/*
 * Carries the project, assessment, demo-mode and updates-available values that
 * ICookieService.GetCookieValuesAsync reads back from request cookies.
 */
namespace ServiceLayer.Helpers;

public class CookieHelpers
{
    public bool ProjectIsSet { get; set; }
    public string SelectedProjectName { get; set; }
    public int SelectedProjectId { get; set; }

    public string SelectedAssessmentName { get; set; }
    public int SelectedAssessmentId { get; set; }

    public bool IsDemoMode { get; set; }
    public bool IsUpdatesAvailable { get; set; }
}
