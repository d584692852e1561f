using Microsoft.AspNetCore.Http;
using ServiceLayer.Helpers;

namespace ServiceLayer.Interfaces;
/// <summary>
/// Writes and reads the cookies that remember the chosen project and assessment, demo mode and the
/// update notice.
/// </summary>
public interface ICookieService
{
    /// <summary>
    /// Each setter writes to the response cookies, so the new value is only seen on the next
    /// request.
    /// </summary>
    Task<bool> SetDemoModeAsync(IResponseCookies cookies, bool isDemo);

    /// <summary>
    /// Project id and name are stored together so the name can be shown without a database lookup.
    /// </summary>
    Task<bool> SetProjectAsync(IResponseCookies cookies, int Id, string name);

    Task<bool> SetAssessmentAsync(IResponseCookies cookies, int Id, string name);

    /// <summary>
    /// Clears the selected project from the response cookies.
    /// </summary>
    Task<bool> CloseProjectAsync(IResponseCookies cookies);

    Task<bool> CloseAssessmentAsync(IResponseCookies cookies);

    /// <summary>
    /// Removes all values this service sets.
    /// </summary>
    Task<bool> ClearCookiesAsync(IResponseCookies cookies);

    /// <summary>
    /// This method simply retrieves the cookie values from the request.
    /// </summary>
    /// <param name="cookies"></param>
    /// <returns></returns>
    Task<CookieHelpers> GetCookieValuesAsync(IRequestCookieCollection cookies);

    /// <summary>
    /// This method sets a cookie with the updates available to show a notification in the site top.
    ///
    /// This is called from the home controller.   By using a cookie it doesn't make sense
    /// to check for updates on every page.   It'll only check when the app is freshly started.
    /// 
    /// It saves a few round trips to the DB.
    /// </summary>
    /// <param name="cookies"></param>
    /// <param name="isUpdatesAvailable"></param>
    /// <returns></returns>
    Task<bool> SetUpdatesAvailableAsync(IResponseCookies cookies, bool isUpdatesAvailable);
}
