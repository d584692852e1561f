namespace FenveTix.Helpers
{
    /// <summary>
    /// Names of the settings stored in the Configurations table.
    /// </summary>
    public static class ConfigurationHelpers
    {
        public const string CreateReportLock = "CreateReportLock";
        public const string AllowUsersToRegister = "AllowUsersToRegister";
        public const string KeepProjectTransformLogsForDays = "KeepProjectTransformLogsForDays";
    }
}
