/*
 * Reuses ReportQueryDataBaseClass unchanged under a type of its own.
 */
using FenveTix.Entities;

namespace FenveTix.SqliteExporterEntities
{
    public class QueryTable : ReportQueryDataBaseClass
    {
    }
}
