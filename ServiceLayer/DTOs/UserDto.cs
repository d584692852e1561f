/*
 * A user on the administration pages. The required UserName is labelled E-mail. It also carries a
 * required password, a confirmation field, the user's license and whether the user is an
 * administrator.
 */
using System.ComponentModel.DataAnnotations;

namespace ServiceLayer.DTOs;

public class UserDto
{
    public string Id { get; set; }
    [Required, Display(Name = "E-mail")] public string UserName { get; set; }
    public string Email { get; set; }
    public LicenseDto License { get; set; }

    [Required, DataType(DataType.Password)] public string Password { get; set; }
    [DataType(DataType.Password), Display(Name = "Confirm password")] public string ConfirmPassword { get; set; }
    public bool IsUserAdministrator { get; set; }
}
