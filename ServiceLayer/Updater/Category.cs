namespace ServiceLayer.Updater;

/// <summary>
/// The kind of a listed change.
/// </summary>
public enum Category
{
	New,
	Improved,
	Fixed
}
