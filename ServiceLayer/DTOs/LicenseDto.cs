
namespace ServiceLayer.DTOs;

/// <summary>
/// A user's licence: the registered file name from the database, the rest read from the verified
/// licence file.
/// </summary>
public class LicenseDto
{
    public int Id { get; set; }
    public string ApplicationUserId { get; set; }
    public string FileName { get; set; }

    public string LicenseStatus { get; set; }
    public bool IsValid { get; set; }
    public string Name { get; set; }
    public string Company { get; set; }
    public string Email { get; set; }
    public string Address { get; set; }
    public string Zip { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
    public string Signature { get; set; }
    public string StartDateTimeString { get; set; }
    public DateTime StartDate { get; set; }
    public string ExpiryDateTimeString { get; set; }
    public DateTime ExpiryDate { get; set; }
}
