/*
 * Checks and reads a user's license, using the licenses folder the caller supplies.
 */
using ServiceLayer.DTOs;

namespace ServiceLayer.Interfaces;

public interface ILicenseService
{
    Task<bool> IsUserLicensedAsync(string userId, string licensesFolder);
    Task<LicenseDto> GetLicenseAsync(string userId, string licensesFolder);
}
