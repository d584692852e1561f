/*
 * Stores application settings as name/value rows in the Configurations table, looked up by names
 * from ConfigurationHelpers, with values kept as text. Each setting is read with a
 * FirstOrDefaultAsync lookup by name. The registration and report-lock checks and setters first
 * create a missing row through the matching Create method, which seeds it with "false". Boolean
 * values are tested with case-insensitive Contains, so both the seeded "false" and
 * bool.ToString()'s "False" match. The report lock keeps its state in ConfigValue, the time it was
 * taken in ConfigDate and who took it in ConfigOther, and GetReportLockInformationAsync turns
 * these into a message.
 */
using Microsoft.EntityFrameworkCore;
using FenveTix;
using FenveTix.Entities;
using FenveTix.Helpers;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Services;

public class ConfigurationService: IConfigurationService
{
    private readonly DataContext _dataContext;
    public ConfigurationService(DataContext dataContext)
    {
        _dataContext = dataContext;
    }
    
    /// <summary>
    /// A missing row is created as "false", and the answer then depends on the user count: with 0
    /// users registration is allowed, with 3 users it is not. "false" is tested before "true", so a
    /// value containing both counts as false, and a value containing neither returns false.
    /// </summary>
    public async Task<bool> AreUsersAllowedToRegisterAsync()
    {
        var userRegisterConfig = await _dataContext.Configurations
            .Where(x => x.ConfigName == ConfigurationHelpers.AllowUsersToRegister).FirstOrDefaultAsync();

        if (userRegisterConfig == null)
        {
            await CreateConfigurationAreUsersAllowedToRegisterAsync();

            var usersCount = await _dataContext.Users.CountAsync();
            return usersCount == 0; 
        }

        if (userRegisterConfig.ConfigValue.Contains("false", StringComparison.OrdinalIgnoreCase))
        {
            var usersCount = await _dataContext.Users.CountAsync();
            return usersCount == 0; 
        }
        
        if (userRegisterConfig.ConfigValue.Contains("true", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }
    
    public async Task<bool> AllowUsersToRegisterAsync(bool allow)
    {
        var userRegisterConfig = await _dataContext.Configurations
            .Where(x => x.ConfigName == ConfigurationHelpers.AllowUsersToRegister).FirstOrDefaultAsync();

        if (userRegisterConfig == null)
        {
            await CreateConfigurationAreUsersAllowedToRegisterAsync();
            userRegisterConfig = await _dataContext.Configurations
                .Where(x => x.ConfigName == ConfigurationHelpers.AllowUsersToRegister).FirstOrDefaultAsync();
        }
        
        // bool.ToString() writes "True" or "False", which the Contains checks match
        // case-insensitively; ConfigDate gets today's date at midnight.
        userRegisterConfig.ConfigValue = allow.ToString();
        userRegisterConfig.ConfigDate = DateTime.Today;
        
        _dataContext.Update(userRegisterConfig);
        // True when at least one row was saved.
        if (await _dataContext.SaveChangesAsync() >= 1)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Returns false when the row already exists, so true means this call inserted it; with the
    /// seeded "false", registration stays open only while no users exist.
    /// </summary>
    public async Task<bool> CreateConfigurationAreUsersAllowedToRegisterAsync()
    {
        var config = await _dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.AllowUsersToRegister)
            .FirstOrDefaultAsync();
        
        if (config != null)
        {
            return false;
        }
        
        _dataContext.Configurations.AddRange(new List<Configuration>()
        {
            new ()
            {
                ConfigDate = DateTime.Today,
                ConfigName = ConfigurationHelpers.AllowUsersToRegister,
                ConfigValue = "false"
            }
        });
        
        if (await _dataContext.SaveChangesAsync() >= 1)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Same pattern for the report lock: inserts an unlocked row only when none exists.
    /// </summary>
    public async Task<bool> CreateConfigurationCreateReportLockAsync()
    {
        var config = await _dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.CreateReportLock)
            .FirstOrDefaultAsync();
        
        if (config != null)
        {
            return false;
        }
        
        _dataContext.Configurations.AddRange(new List<Configuration>()
        {
            new ()
            {
                ConfigDate = DateTime.Today,
                ConfigName = ConfigurationHelpers.CreateReportLock,
                ConfigValue = "false"
            }
        });
        
        if (await _dataContext.SaveChangesAsync() >= 1)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// A missing row is created unlocked and read back before it is changed.
    /// </summary>
    public async Task<bool> ReportLockAsync(bool locked, string userName = "")
    {
        var reportLockConfig = await _dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.CreateReportLock).FirstOrDefaultAsync();
        if (reportLockConfig == null)
        {
            await CreateConfigurationCreateReportLockAsync();
            reportLockConfig = await _dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.CreateReportLock).FirstOrDefaultAsync();
        }
        
        reportLockConfig.ConfigValue = locked.ToString();
        // Full local date and time, unlike the midnight dates elsewhere;
        // GetReportLockInformationAsync reports it as the start time.
        reportLockConfig.ConfigDate = DateTime.Now;
        // Example: locked true gives ConfigValue "True", which matches here; unlocking skips this,
        // so ConfigOther keeps the last user name.
        if (reportLockConfig.ConfigValue.Contains("true", StringComparison.OrdinalIgnoreCase))
        {
            // ConfigOther holds the name alone; GetReportLockInformationAsync puts it in its sentence.
            reportLockConfig.ConfigOther = userName;
        }
        
        _dataContext.Update(reportLockConfig);
        if (await _dataContext.SaveChangesAsync() >= 1)
        {
            return true;
        }

        return false;
    }
    
    public async Task<bool> IsCreateReportLockedAsync()
    {
        var reportLockConfig = await _dataContext.Configurations
            .Where(x => x.ConfigName == ConfigurationHelpers.CreateReportLock)
            .FirstOrDefaultAsync();

        // A missing row is seeded unlocked and reported as unlocked.
        if (reportLockConfig == null)
        {
            await CreateConfigurationCreateReportLockAsync();
            return false;
        }

        if (reportLockConfig.ConfigValue.Contains("false", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        
        if (reportLockConfig.ConfigValue.Contains("true", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }
    
    public async Task<string> GetReportLockInformationAsync()
    {
        var reportLockConfig = await _dataContext.Configurations
            .Where(x => x.ConfigName == ConfigurationHelpers.CreateReportLock)
            .FirstOrDefaultAsync();


        // ConfigDate is formatted with the current culture's default date and time format.
        return $"A report is being created by {reportLockConfig.ConfigOther}. The report creation started at {reportLockConfig.ConfigDate}";

    }
    
    /// <summary>
    /// Returns the stored text as is, or an error message instead of a number when the row is
    /// missing, so a caller parsing the result as a number must expect that text.
    /// </summary>
    public async Task<string> GetKeepProjectTransformLogsForDaysAsync()
    {
        var configuration = await _dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.KeepProjectTransformLogsForDays).FirstOrDefaultAsync();
        if (configuration == null)
        {
            return "Error, value could not be read";
        }
        return configuration.ConfigValue;
    }
    
    /// <summary>
    /// Only updates an existing row and never creates one; returns true once the row is found and
    /// saved, without checking how many rows changed.
    /// </summary>
    public async Task<bool> SetKeepProjectTransformLogsForDaysAsync(int newValue)
    {
        var configuration = await _dataContext.Configurations.Where(x => x.ConfigName == ConfigurationHelpers.KeepProjectTransformLogsForDays).FirstOrDefaultAsync();
        if (configuration != null)
        {
            configuration.ConfigValue = newValue.ToString();
            _dataContext.Update(configuration);
            _dataContext.SaveChanges();
            return true;
        }

        return false;
    }
}
