/*
 * Tests the user administration and account pages through signed-in browsers from PortalFactory.
 * Each test starts its own portal, creates the users it needs and posts forms through AddUserAsync
 * and ChangePasswordAsync. These helpers fill the password fields with PortalFactory.Password or a
 * fixed new password unless a test passes other values. Errors found by form validation come back
 * in the response body. Outcomes that follow a redirect are read from the page its Location names.
 */
using Xunit;

namespace PelvoZa.Tests;

public class UserPagesTests
{
    private const string UserEmail = "user@portal.test";

    [Fact]
    public async Task ManagementPageListsUsersWithTheirLicence()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(PortalFactory.AdminEmail, administrator: true);
        await portal.CreateUserAsync(UserEmail);
        var admin = await portal.SignInAsync(PortalFactory.AdminEmail);

        var page = await admin.GetStringAsync("/Admin/UserManagement");

        Assert.Contains(UserEmail, page);
        // The plain user has no licence, so the table shows the no-licence cell.
        Assert.Contains("<td>No license registered</td>", page);
    }

    [Fact]
    public async Task AdminAddsUsersWhoSignInAndRefusedPasswordsShowTheirMessage()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(PortalFactory.AdminEmail, administrator: true);
        var admin = await portal.SignInAsync(PortalFactory.AdminEmail);

        // Only the password differs from the default confirmation, so the two do not match.
        var mismatch = await AddUserAsync(admin, UserEmail, "Other-pass2");
        Assert.Contains("Error, passwords does not match!", await mismatch.Content.ReadAsStringAsync());
        var empty = await AddUserAsync(admin, UserEmail, "", "");
        Assert.Contains("The Password field is required.", await empty.Content.ReadAsStringAsync());
        // Three matching characters pass the form, but the password rules refuse them. That
        // message appears only on the page the redirect leads to.
        var rejected = await AddUserAsync(admin, UserEmail, "abc", "abc");
        Assert.Contains("Passwords must be at least 6 characters.", await admin.GetStringAsync(rejected.Headers.Location));

        // Adding two users in turn shows that a second one is accepted. Signing each one in with
        // the default password shows that the accounts work.
        foreach (var email in new[] { UserEmail, "second@portal.test" })
        {
            var added = await AddUserAsync(admin, email);
            Assert.Contains($"User {email} added successfully.", await admin.GetStringAsync(added.Headers.Location));
            await portal.SignInAsync(email);
        }
    }

    [Fact]
    public async Task UserWhoIsNoAdminIsDeniedAdmin()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(UserEmail);
        var user = await portal.SignInAsync(UserEmail);

        var response = await user.GetAsync("/Admin/UserManagement");

        // A signed-in user without the administrator role is redirected to the access-denied page
        // instead.
        Assert.StartsWith("https://localhost/User/AccessDenied", response.Headers.Location.ToString());
    }

    [Fact]
    public async Task UserChangesPasswordAfterAWrongCurrentOneIsRefused()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(UserEmail);
        var user = await portal.SignInAsync(UserEmail);

        var empty = await ChangePasswordAsync(user, "");
        Assert.Contains("the entered values are not valid", await empty.Content.ReadAsStringAsync());
        var wrong = await ChangePasswordAsync(user, "Wrong-pass1");
        Assert.Contains("The current password is incorrect", await wrong.Content.ReadAsStringAsync());
        // With the right current password, here PortalFactory.Password, the change goes through
        // and the success message appears after the redirect.
        var changed = await ChangePasswordAsync(user, PortalFactory.Password);
        Assert.Contains("Password changed successfully", await user.GetStringAsync(changed.Headers.Location));

        // Signing in with the new password shows that it was stored.
        await portal.SignInAsync(UserEmail, "New-pass2");
    }

    [Fact]
    public async Task LicenceAndDemoModePagesShow()
    {
        using var portal = new PortalFactory();
        await portal.CreateUserAsync(UserEmail);
        var user = await portal.SignInAsync(UserEmail);

        Assert.Contains("Status: No license registered", await user.GetStringAsync("/User/License"));
        Assert.Contains("runs in demo mode", await user.GetStringAsync("/User/DemoMode"));
    }

    /// <summary>
    /// Both password fields default to the same value, so passing only an e-mail gives a valid,
    /// matching pair.
    /// </summary>
    private static Task<HttpResponseMessage> AddUserAsync(HttpClient admin, string email, string password = PortalFactory.Password, string confirmation = PortalFactory.Password)
    {
        return admin.PostFormAsync("/Admin/AddUser", new() { ["UserDto.UserName"] = email, ["UserDto.Password"] = password, ["UserDto.ConfirmPassword"] = confirmation });
    }

    private static Task<HttpResponseMessage> ChangePasswordAsync(HttpClient user, string current)
    {
        // Only the current password varies between calls. The new password and its confirmation
        // are always New-pass2.
        return user.PostFormAsync("/User/ChangePassword", new() { ["CurrentPassword"] = current, ["NewPassword"] = "New-pass2", ["NewPasswordConfirm"] = "New-pass2" });
    }
}
