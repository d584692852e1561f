/*
 * A single check for whether newer versions are available.
 */
namespace ServiceLayer.Interfaces;

public interface IUpdaterService
{
    Task<bool> CheckIfNewVersionsAreAvailable();
}
