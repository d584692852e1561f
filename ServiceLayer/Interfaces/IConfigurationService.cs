namespace ServiceLayer.Interfaces;
/// <summary>
/// Site-wide settings stored in the database, including registration, the report import lock and
/// transform log retention.
/// </summary>
public interface IConfigurationService
{
    /// <summary>
    /// Reports whether new users may register on the site.
    /// </summary>
    Task<bool> AreUsersAllowedToRegisterAsync();

    /// <summary>
    /// Turns registration on or off; the returned bool reports whether the setting was saved.
    /// </summary>
    Task<bool> AllowUsersToRegisterAsync(bool allow);

    /// <summary>
    /// Creates the registration setting entry, meant for initialization before the setting is read
    /// or changed.
    /// </summary>
    Task<bool> CreateConfigurationAreUsersAllowedToRegisterAsync();

    /// <summary>
    /// This method creates an entry for whether report imports are allowed or not.
    /// It's used during initialization to create this config setting.
    /// 
    /// This must only be called in situations where an import isn't happening.
    /// </summary>
    /// <returns></returns>
    Task<bool> CreateConfigurationCreateReportLockAsync();

    /// <summary>
    /// This method allows/disallows the creation of new imports.
    /// </summary>
    /// <param name="locked"></param>
    /// <returns></returns>
    Task<bool> ReportLockAsync(bool locked, string userName = "");

    /// <summary>
    /// This method checks if the lock to allow creation of new reports is engaged
    /// </summary>
    /// <returns></returns>
    Task<bool> IsCreateReportLockedAsync();

    /// <summary>
    /// This method returns the username or the IP of the user who has engaged the report import lock.
    /// </summary>
    /// <returns></returns>
    Task<string> GetReportLockInformationAsync();

    /// <summary>
    /// This method checks the DB to determine how long to keep transform logs.
    ///
    /// That value is used during import processing to cleanup DB objects.
    /// The file cleanup process polls this and does the same cleanup too.
    /// </summary>
    /// <returns></returns>
    Task<string> GetKeepProjectTransformLogsForDaysAsync();

    /// <summary>
    /// This method sets the value for how long to keep transform logs before they're
    /// deleted.
    /// </summary>
    /// <param name="newValue"></param>
    /// <returns></returns>
    Task<bool> SetKeepProjectTransformLogsForDaysAsync(int newValue);
}
