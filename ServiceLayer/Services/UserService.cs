/*
 * Wraps ASP.NET Core Identity's UserManager to list, read, create, update and delete
 * ApplicationUser records and reset their passwords, returning AutoMapper DTOs. Administrator
 * status is not an Identity role but a claim of type "role" with value "UserAdministrator". The
 * add, remove and check methods all use that pair, and the paged, full and single-user reads fill
 * IsUserAdministrator by calling IsUserAdministratorAsync for each user. Removing the claim is
 * refused unless at least two users hold it, so the last administrator keeps it.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;

namespace ServiceLayer.Services
{
    public class UserService : IUserService
    {

        private readonly UserManager<ApplicationUser> _userManager;
        private readonly IMapper _mapper;
        private readonly ILogger<UserService> _logger;

        public UserService(UserManager<ApplicationUser> userManager, IMapper mapper, ILogger<UserService> logger)
        {
            _userManager = userManager;
            _mapper = mapper;
            _logger = logger;
        }

        /// <summary>
        /// Only "id" and "username" can be sorted on, matched case-insensitively. Any direction
        /// other than exactly "asc" sorts descending, and an unknown column falls back to Id
        /// ascending whatever the direction.
        /// </summary>
        public async Task<List<UserDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters)
        {
            var user = _userManager.Users.Select(x => x);

            switch (paginationAndSortingParameters.SortColumn.ToLower())
            {
                case "id":
                    user = paginationAndSortingParameters.SortDirection == "asc" ? user.OrderBy(x => x.Id) : user.OrderByDescending(x => x.Id);
                    break;
                case "username":
                    user = paginationAndSortingParameters.SortDirection == "asc" ? user.OrderBy(x => x.UserName) : user.OrderByDescending(x => x.UserName);
                    break;
                default: user = user.OrderBy(x => x.Id);
                    break;
            }
            var users = await user.Skip(paginationAndSortingParameters.Skip).Take(paginationAndSortingParameters.PageSize)
                .ProjectTo<UserDto>(_mapper.ConfigurationProvider)
                .ToListAsync();

            // Each user on the page costs two more queries: one to load the entity and one to load
            // its claims.
            foreach (var u in users)
            {
                var isAdmin = await IsUserAdministratorAsync(u.Id);
                u.IsUserAdministrator = isAdmin;
            }

            return users;
        }

        public async Task<List<UserDto>> GetAllAsync()
        {
            var users = await _userManager.Users
                         .ProjectTo<UserDto>(_mapper.ConfigurationProvider)
                         .ToListAsync();
            // Runs over every user in the store, so the claim lookups grow with the total user
            // count rather than with a page size.
            foreach (var u in users)
            {
                var isAdmin = await IsUserAdministratorAsync(u.Id);
                u.IsUserAdministrator = isAdmin;
            }
            return users;
        }

        public async Task<UserDto> GetUserAsync(string id)
        {
            var userDto = await _userManager.Users.Where(x => x.Id == id)
                         .ProjectTo<UserDto>(_mapper.ConfigurationProvider).FirstOrDefaultAsync();
            var isAdmin = await IsUserAdministratorAsync(id);
            userDto.IsUserAdministrator = isAdmin;
            return userDto;
        }

        /// <summary>
        /// UserName and Email are both set to the email. The == test compares references, matching
        /// the shared IdentityResult.Success instance that Identity returns on success. On failure
        /// the user slot is null and the text lists each Identity error on its own line; on success
        /// the text is empty.
        /// </summary>
        public async Task<Tuple<ApplicationUser, string>> CreateUserAsync(string email, string password)
        {
            var user = new ApplicationUser
            {
                UserName = email,
                Email = email
            };

            var result = await _userManager.CreateAsync(user, password);

            if (result == IdentityResult.Success)
            {
                return new Tuple<ApplicationUser, string>(user, string.Empty);
            }
            else
            {
                var stringBuilder = new StringBuilder();

                foreach (var error in result.Errors)
                {
                    stringBuilder.AppendLine(error.Description);
                }

                var errors = stringBuilder.ToString();

                return new Tuple<ApplicationUser, string>(null, errors);
            }
        }

        public async Task<IdentityResult> AddUserAsync(UserDto dto)
        {
            var appUser = new ApplicationUser();
            _mapper.Map(dto, appUser);

            // A fresh GUID string replaces whatever Id the mapping copied from the DTO, so a new
            // user never takes a caller-supplied Id.
            appUser.Id = Guid.NewGuid().ToString();

            return await _userManager.CreateAsync(appUser, dto.Password);
        }

        public async Task<IdentityResult> UpdateUserAsync(UserDto dto)
        {
            var appUser = await _userManager.Users.FirstOrDefaultAsync(x => x.Id == dto.Id);
            _mapper.Map(dto, appUser);

            // The caller gets only the result of UpdateAsync; the outcomes of the two
            // normalization calls after it are not returned.
            var result = await _userManager.UpdateAsync(appUser);
            await _userManager.UpdateNormalizedEmailAsync(appUser);
            await _userManager.UpdateNormalizedUserNameAsync(appUser);

            return result;
        }

        public async Task<IdentityResult> ChangeUserPasswordAsync(ChangeUserPasswordDto dto)
        {
            var user = await _userManager.Users.FirstOrDefaultAsync(x => x.Id == dto.Id);
            // A reset token is generated and spent at once, so the new password is set without the
            // current one and still goes through Identity's password validation.
            var token = await _userManager.GeneratePasswordResetTokenAsync(user);
            return await _userManager.ResetPasswordAsync(user, token, dto.NewPassword);
        }

        public async Task<IdentityResult> DeleteUserAsync(string id)
        {
            var appUser = await _userManager.Users.FirstOrDefaultAsync(x => x.Id == id);
            return await _userManager.DeleteAsync(appUser);
        }

        /// <summary>
        /// Goes through GetUserAsync, so it also runs the administrator lookup, and it reads
        /// validity from the License on the DTO.
        /// </summary>
        public async Task<bool> IsUserLicensedAsync(string userId)
        {
            var userDto = await GetUserAsync(userId);
            var isValid = userDto.License.IsValid;
            return isValid;
        }

        /// <summary>
        /// A missing user makes FirstAsync throw; that exception and any other are logged and give
        /// false. Identity errors are joined with ";" into one log line.
        /// </summary>
        public async Task<bool> AddUserAdministratorRoleAsync(string userId)
        {
            try
            {
                var user = await _userManager.Users.Where(x => x.Id == userId).FirstAsync();
                var identityResult = await _userManager.AddClaimAsync(user, new Claim("role", "UserAdministrator"));
                if (identityResult.Succeeded)
                {
                    _logger.LogInformation($"Added user {user.UserName} to user administrator role.");
                    return true;
                }
                else
                {
                    var errors = string.Join(";", identityResult.Errors.Select(x => x.Description).ToList());
                    _logger.LogError($"Error while trying to add user {user.UserName} to user administrator role. (Errors: {errors})");
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to add user to user administrator role.");
                return false;
            }
        }

        public async Task<bool> RemoveUserAdministratorRoleAsync(string userId)
        {
            try
            {
                var user = await _userManager.Users.Where(x => x.Id == userId).FirstAsync();

                var usersWithUserAdministratorRole = await _userManager.GetUsersForClaimAsync(new Claim("role", "UserAdministrator"));
                // Two or more holders are needed before the claim is removed, so at least one
                // always remains. With holders A and B, removing A leaves B; with only A, the
                // request is refused and false is returned.
                if (usersWithUserAdministratorRole != null && usersWithUserAdministratorRole.Count >= 2)
                {
                    var identityResult = await _userManager.RemoveClaimAsync(user, new Claim("role", "UserAdministrator"));
                    if (identityResult.Succeeded)
                    {
                        _logger.LogInformation($"Removed user {user.UserName} from user administrator role.");
                        return true;
                    }
                    else
                    {
                        var errors = string.Join(";", identityResult.Errors.Select(x => x.Description).ToList());
                        _logger.LogError($"Error while trying to remove user {user.UserName} from user administrator role. (Errors: {errors})");
                        return false;
                    }
                }
                else
                {
                    _logger.LogError("Cannot remove user administrator role, since this would result in no user having the user administrator role. Give the user administrator role to another user before removing the role from this user.");
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while trying to remove user from user administrator role.");
                return false;
            }
        }

        /// <summary>
        /// Type and value must match exactly, including case. FirstAsync throws when no user has
        /// the Id, and nothing here catches it, so the exception reaches the list and single-user
        /// reads that call this method.
        /// </summary>
        public async Task<bool> IsUserAdministratorAsync(string userId)
        {
            var user = await _userManager.Users.Where(x => x.Id == userId).FirstAsync();
            var claims = await _userManager.GetClaimsAsync(user);
            foreach (var claim in claims)
            {
                if (claim.Type == "role" && claim.Value == "UserAdministrator")
                {
                    return true;
                }
            }

            return false;
        }
    }
}
