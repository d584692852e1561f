/*
 * Holds only a string Id for a partial table.
 */
namespace ServiceLayer.Helpers;

public class PartialTableProperties
{
	public string Id { get; set; }
}
