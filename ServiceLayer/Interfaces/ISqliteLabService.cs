/*
 * An interface with no members, registered under its own name for injection.
 */
namespace ServiceLayer.Interfaces;

public interface ISqliteLabService
{
}
