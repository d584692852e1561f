namespace ServiceLayer.Enums;

/// <summary>
/// What the id handed to a list query names.
/// </summary>
public enum FilterType
{
	Assessment,
	Host
}
