/*
 * Builds a report's bytes for an assessment from a template's id and bytes, taking the user's
 * license state into account.
 */
namespace ServiceLayer.Interfaces;

public interface IReportService
{
    Task<byte[]> CreateReportAsync(int assessmentId, int templateId, byte[] templateByteArray, bool userHasValidLicense);
}
