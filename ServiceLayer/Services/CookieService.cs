/*
 * Keeps the user's current project, current assessment and two flags in response cookies, and
 * reads them back from request cookies into a CookieHelpers object. All values are written as
 * strings with shared options marked Secure and SameSite=Lax, and booleans are stored with
 * bool.ToString(), giving "True" or "False". Closing a project also removes the assessment
 * cookies, while ClearCookiesAsync removes all six names this class writes. Each setter and
 * remover returns true.
 */
using Microsoft.AspNetCore.Http;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using CookieOptions = Microsoft.AspNetCore.Http.CookieOptions;


namespace ServiceLayer.Services;

public class CookieService: ICookieService
{
    /// <summary>
    /// One options instance is reused for every Append, so all cookies share these settings.
    /// </summary>
    private readonly CookieOptions _cookieOptions;

    public CookieService()
    {
        _cookieOptions = new CookieOptions() { Secure = true, SameSite = SameSiteMode.Lax };
    }
    public async Task<bool> SetDemoModeAsync(IResponseCookies cookies, bool isLicenseValid)
    {
        cookies.Append("IsLicenseValid", isLicenseValid.ToString(), _cookieOptions);
        return true;
    }
    
    public async Task<bool> SetProjectAsync(IResponseCookies cookies, int id, string name)
    {
        cookies.Append("CurrentProjectId", id.ToString(), _cookieOptions);
        cookies.Append("CurrentProjectName", name, _cookieOptions);
        return true;
    }
    
    public async Task<bool> SetAssessmentAsync(IResponseCookies cookies, int id, string name)
    {
        cookies.Append("CurrentAssessmentId", id.ToString(), _cookieOptions);
        cookies.Append("CurrentAssessmentName", name, _cookieOptions);
        return true;
    }

    public async Task<bool> CloseProjectAsync(IResponseCookies cookies)
    {
        // The assessment cookies go too, so no assessment stays selected once no project is.
        cookies.Delete("CurrentProjectId");
        cookies.Delete("CurrentProjectName");
        cookies.Delete("CurrentAssessmentId");
        cookies.Delete("CurrentAssessmentName");
        return true;
    }
    
    public async Task<bool> CloseAssessmentAsync(IResponseCookies cookies)
    {
        cookies.Delete("CurrentAssessmentId");
        cookies.Delete("CurrentAssessmentName");
        return true;
    }

    public async Task<CookieHelpers> GetCookieValuesAsync(IRequestCookieCollection cookies)
    {
        // A missing cookie reads as null, which Convert.ToInt32 turns into 0, so an absent project
        // or assessment id comes back as 0; a non-numeric value throws FormatException. The flags
        // compare exactly with "True": "True" gives true, while "true" or a missing cookie gives
        // false.
        return new CookieHelpers()
        {
            ProjectIsSet = cookies.ContainsKey("CurrentProjectId"),
            SelectedProjectId = Convert.ToInt32(cookies["CurrentProjectId"]),
            SelectedProjectName = cookies["CurrentProjectName"],
            SelectedAssessmentId = Convert.ToInt32(cookies["CurrentAssessmentId"]),
            SelectedAssessmentName = cookies["CurrentAssessmentName"],
            IsDemoMode = cookies["IsLicenseValid"] == true.ToString(),
            IsUpdatesAvailable = cookies["IsUpdatesAvailable"] == true.ToString()
        };
    }
    
    public async Task<bool> SetUpdatesAvailableAsync(IResponseCookies cookies, bool isUpdatesAvailable)
    {
        cookies.Append("IsUpdatesAvailable", isUpdatesAvailable.ToString(), _cookieOptions);
        return true;
    }

    public async Task<bool> ClearCookiesAsync(IResponseCookies cookies)
    {
        cookies.Delete("IsLicenseValid");
        cookies.Delete("CurrentProjectId");
        cookies.Delete("CurrentProjectName");
        cookies.Delete("CurrentAssessmentId");
        cookies.Delete("CurrentAssessmentName");
        cookies.Delete("IsUpdatesAvailable");
        return true;
    }
}
