/*
 * Reuses ReportQueryDataBaseClass unchanged under a type of its own.
 */
using FenveTix.Entities;

namespace FenveTix.SqliteLabDataEntities
{
    public class SqliteLabData : ReportQueryDataBaseClass
    {
    }
}
