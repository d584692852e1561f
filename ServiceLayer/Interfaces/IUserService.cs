/*
 * Lists users page by page, creates or adds accounts, and grants the administrator role.
 */
using FenveTix.Entities;
using Microsoft.AspNetCore.Identity;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;

namespace ServiceLayer.Interfaces;

public interface IUserService
{
    Task<List<UserDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters);
    /// <summary>
    /// The result pairs the created user with a string.
    /// </summary>
    Task<Tuple<ApplicationUser, string>> CreateUserAsync(string email, string password);
    Task<IdentityResult> AddUserAsync(UserDto dto);
    Task<bool> AddUserAdministratorRoleAsync(string userId);
}
