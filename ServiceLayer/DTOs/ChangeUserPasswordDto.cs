/*
 * Holds the id of a user and the new password to set for that user.
 */
namespace ServiceLayer.DTOs;

public class ChangeUserPasswordDto
{
    public string Id { get; set; }
    public string NewPassword { get; set; }
}
