using AutoMapper;
using AutoMapper.QueryableExtensions;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;
using File = System.IO.File;
using Path = System.IO.Path;


namespace ServiceLayer.Services
{
    /// <summary>
    /// Service which handles all functionality regarding license management.
    /// </summary>
    public class LicenseService(DataContext dataContext, IMapper mapper, ILogger<LicenseService> log, IUserService userService) : ILicenseService
    {
        private readonly DataContext _dataContext = dataContext;
        private readonly IMapper _mapper = mapper;
        private readonly ILogger<LicenseService> _log = log;
        private readonly IUserService _userService = userService;

        private RSACryptoServiceProvider? _publicKey;
        private string? _publicKeyXmlString = "<RSAKeyValue><Modulus>1dSMViAGUEJB8PsYaZgKTNvzpbw/x2fXzkN9nhpNDvrFc4vdVoTN8+9v5lZw6W+sSHbFW6CpeoqJSahAF6IeGRCVQwORy5Xb2TSLk8WKoDZup+Umcg9r9Bw9Ny9UqrQRobNz7zbep9Owg+NkLusR/lCJzczL4u3nWAGU74Ra+nDtqnvAah3Rujn4yvL1NIlWfeZ1TIa5KrY/ymETHKQw/+lUdCUx3Rsat8vam60ESpoIwQFnLAig1j+Q9LKDnc+B+Jm4rlPnfHLiQRlV+C4d1Dx4kc92whhTX9pm0D9X+syZOGKjuNkLqDhVDFQEYGy5Ab6VFxGlsVdPIQMCyrU4ALSVww80lssfyIwwpUU7jzbQww5nPB5/VrOVONuCO0D12/2NgvZ9xCWDnPiSI1VGGgM3CRKXqMlyv5Wn7Azd05VnzCbZ6RX7eHca5NBDmEOWC0QcgUR3G4eEtEYKcQKZswaZW5OMxQYqfD6zzcY39R5WtBmeZqMfvTbYXqY3nJrBwlogLXTSSLrMN1LJ5tTLW9mtqwS1HjF9zLqGtgwQvZjh0FWlQ7XMUMOPFybfmL6zCPju4vXzG3iblXO5YLFLzzBwy2yujWx84PgPp2wwBdbP5/bpwYmmEyOIwkqSzaCUiZZXP6rxrX4jektgYKsmv/fd+5dRLanK2ui7HtoMMEk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    

        /// <summary>
        /// Checks if the license is valid, tied to a user, not expired and not changed from the original license file.
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="licensesFolder">The license folder.</param>
        /// <returns>True if the license is valid, false otherwise.</returns>
        public async Task<bool> IsUserLicensedAsync(string userId, string licensesFolder)
        {

            // Get license object
            var license = await GetLicenseAsync(userId, licensesFolder);

            // Sharing check: a valid licence is rejected when another user has a licence with the
            // same expiry string. Two different licence files that happen to share an expiry
            // timestamp therefore also count as shared.
            if (license.IsValid)
            {
                // Find if any license file with the same expiryTime is already registered to another user
                var licenses = await GetLicensesAsync(licensesFolder);
                // GetLicensesAsync reads and verifies every registered licence file, so the cost
                // of this check grows with the number of registered users.
                var matchingLicenses = licenses.Where(x => x.ExpiryDateTimeString == license.ExpiryDateTimeString && x.ApplicationUserId != userId).ToList();

                if (matchingLicenses.Any())
                {
                    // Set license invallid (file is being shared between users)
                    license.IsValid =false;
                }
            }
            return license.IsValid;
        }

        /// <summary>
        /// Retrieve license tied to a user.
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="licensesFolder">The license folder.</param>
        /// <returns>The license DTO.</returns>
        public async Task<LicenseDto> GetLicenseAsync(string userId, string licensesFolder)
        {
            //Get the users license path
            LicenseDto license = await _dataContext.Licenses.Where (x => x.ApplicationUser.Id == userId) .ProjectTo<LicenseDto>(_mapper.ConfigurationProvider).SingleOrDefaultAsync();
            // If no license is found, create add license with "No license registered" as Status  
            if (license == null)
            {
                _log.LogInformation("No license found for userID: " + userId);
                return new LicenseDto() { IsValid = false, LicenseStatus = "No license registered" };
            }

            else if(string.IsNullOrEmpty(license.FileName))
            {
                _log.LogInformation("No license found for userID: " + userId);
                return new LicenseDto() { IsValid = false, LicenseStatus = "No license registered" };
            }
            else
            {
                // Load license from XML file
                string filePath = System.IO.Path.Combine(licensesFolder, license.FileName);
                LicenseDto licenseDTO = await LoadDtoFromLicenseFileAsync(filePath);
                licenseDTO.ApplicationUserId = license.ApplicationUserId;
                licenseDTO.Id = license.Id;
                return licenseDTO;
            }
        }

        /// <summary>
        /// Load license from XML file
        /// </summary>
        /// <param name="filepath">The path of the license file.</param>
        /// <returns>The license DTO.</returns>
        private async Task<LicenseDto> LoadDtoFromLicenseFileAsync(string filepath)
        {
            // Check if file exists
            if (!System.IO.File.Exists(filepath))
            {
                _log.LogError("License file not found: " + filepath);
                return  new LicenseDto() { IsValid = false, LicenseStatus = "License file not found" };
            }

            // Create xml document
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the document from fetching external entities or DTDs while it
            // loads.
            xmlDoc.XmlResolver = null;
            // Whitespace must be preserved because the signature covers the exact document text;
            // normalising it would make valid files fail verification.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(filepath);

            // Load public key 
            _publicKey = new RSACryptoServiceProvider();
            _publicKey.FromXmlString(_publicKeyXmlString);

            // Verify XmlDocument with the public key
            LicenseVerificationResult verificationResult = LicenseHelper.VerifyXml(xmlDoc, _publicKey!);

            LicenseDto licenseDTO = new LicenseDto();
            // If the result is valid create license object from xml file
            if (verificationResult.IsValid)
            {
                // Only a root element named License is read. If the root has another name, the
                // loop never runs and the method returns null instead of a DTO.
                XmlNodeList nodeList = xmlDoc.SelectNodes("/License");

                foreach (XmlNode node in nodeList)
                {
                    licenseDTO.Name = node["name"].InnerText;
                    licenseDTO.Company = node["company"].InnerText;
                    licenseDTO.Email = node["email"].InnerText;
                    licenseDTO.Address = node["address"].InnerText;
                    licenseDTO.Zip = node["zipCode"].InnerText;
                    licenseDTO.City = node["city"].InnerText;
                    licenseDTO.Country = node["country"].InnerText;
                    
                    licenseDTO.StartDateTimeString = node["licenseStartTime"].InnerText;
                    // Only the date part before "T" is kept, so the time of day is ignored.
                    // Example: "2025-03-01T12:00:00" gives 1 March 2025. A value without "T" makes
                    // IndexOf return -1, and Substring then throws.
                    string startDateString = licenseDTO.StartDateTimeString.Substring(0, licenseDTO.StartDateTimeString.IndexOf("T"));
                    licenseDTO.StartDate = DateTime.ParseExact(startDateString, "yyyy-MM-dd", null) ;
 
                    licenseDTO.ExpiryDateTimeString = node["licenseExpiryTime"].InnerText;
                    string expiryDateString = licenseDTO.ExpiryDateTimeString.Substring(0, licenseDTO.ExpiryDateTimeString.IndexOf("T"));
                    licenseDTO.ExpiryDate = DateTime.ParseExact(expiryDateString, "yyyy-MM-dd", null);

                    // Strict comparison: a licence whose expiry date is today already counts as
                    // expired.
                    if (licenseDTO.ExpiryDate > DateTime.Today)
                    {
                        licenseDTO.IsValid = true;
                        licenseDTO.LicenseStatus = "License is valid";
                        return licenseDTO;
                    }
                    else
                    {
                        licenseDTO.IsValid = false;
                        licenseDTO.LicenseStatus = "License has expired";
                        return licenseDTO;
                    }
                }
                _log.LogError("License could not be parsed");
                // Callers read IsValid from the result without a null check.
                return null;
            }
            else // If verification fails set license as invalid
            {
                _log.LogError("Error while trying to parse license file");
                _log.LogError(verificationResult.Result);
                licenseDTO.LicenseStatus = verificationResult.Result;
                return licenseDTO;
            }
        }

        /// <summary>
        /// Registers a licence file on a user after three checks: the signature and expiry must be
        /// valid, the file must not already be held by someone else, and it must not be in
        /// quarantine. On any rejection, the returned DTO has IsValid false and a status message.
        /// </summary>
        public async Task<LicenseDto> RegisterUserLicenseAsync(string userId, string licenseFolder,string fileName)
        {
            string filePath = System.IO.Path.Combine(licenseFolder, fileName);
            var licenseDto = await LoadDtoFromLicenseFileAsync(filePath);
            
            if (licenseDto.IsValid)
            {
                // Check if the license is already registered on another user
                if (await IsLicenseRegisteredAsync(licenseDto,licenseFolder))
                {
                    // The DTO is replaced so that the caller gets IsValid false, not the parsed
                    // valid licence.
                    licenseDto = new LicenseDto();
                    licenseDto.LicenseStatus = "License could not be registered on user: " + userId + " since it is already registered on another user";
                    return licenseDto;
                }
                // Check if the license is quarantined
                else if (await IsLicenseQuarantinedAsync(licenseDto))
                {
                    DateTime expirydate = await GetQuarantinedLicenseEndDate(licenseDto);
                    licenseDto = new LicenseDto();
                    licenseDto.LicenseStatus = "License could not be registered since the license is in quarantine until " + expirydate.Date.ToString("yyyy-MM-dd") + " since it has been used by another user recently";
                    return licenseDto;
                }
                // Register license on user
                else
                {
                    // Get authenticated user
                    var user = await _dataContext.Users.Where(x => x.Id == userId).FirstOrDefaultAsync();

                    // A user holds at most one licence, so any existing one is deleted and saved
                    // before the new one is attached.
                    var usersLicense = await _dataContext.Licenses.Where(x => x.ApplicationUserId == user!.Id).FirstOrDefaultAsync();

                    if (usersLicense != null)
                    {
                        _dataContext.Licenses.Remove(usersLicense);
                        await _dataContext.SaveChangesAsync();
                    }
                    
                    // Make new license object
                    License license = new License() { ApplicationUserId = user.Id, FileName = fileName };
                
                    // Add license to user
                    user!.License = license;
                    _dataContext.Users.Update(user);
                    await _dataContext.SaveChangesAsync();
                    return licenseDto;
                }

                
            }
            // Reached only when the file failed verification, was missing, or has expired.
            return licenseDto;
        }

        /// <summary>
        /// Get list of all registered licenses
        /// </summary>
        /// <param name="licensesFolder">The license folder.</param>
        /// <returns>The list of registered license DTOs.</returns>
        public async Task<List<LicenseDto>> GetLicensesAsync(string licensesFolder)
        {
            List<LicenseDto> licenseDtos = await _dataContext.Licenses.ProjectTo<LicenseDto>(_mapper.ConfigurationProvider).ToListAsync();
            List<LicenseDto> licensesToReturn = new List<LicenseDto>();
            foreach(var licenseDto in licenseDtos)
            {
                // Each licence is reloaded from its file so that the comparisons use signed
                // values, not database columns. Entries whose files are missing come back as
                // invalid DTOs with empty fields.
                var license = await GetLicenseAsync(licenseDto.ApplicationUserId,licensesFolder);
                licensesToReturn.Add(license);
            }
            return licensesToReturn;
        }

        private async Task<bool> IsLicenseRegisteredAsync(LicenseDto license, string licenseFolder)
        {
            // Get all registered licenses
            List<LicenseDto> licenses = await GetLicensesAsync(licenseFolder);

            // See if any registered license exacly matches the new licenses properties
            foreach (LicenseDto licenseDto in licenses)
            {
                // A match needs all five fields to be equal.
                if (license.Name == licenseDto.Name
                    && license.Signature == licenseDto.Signature 
                    && license.Email == licenseDto.Email
                    && license.StartDateTimeString == licenseDto.StartDateTimeString
                    && license.ExpiryDateTimeString == licenseDto.ExpiryDateTimeString)
                {
                    _log.LogError("License already registered to userID: " + license.ApplicationUserId);
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> IsLicenseQuarantinedAsync(LicenseDto license)
        {
            // Quarantine is matched by expiry string only. An entry counts while its end date is
            // more than six days after today. Since removal sets the end to today plus seven, this
            // check only holds on the day of removal.
            return await _dataContext.QuarantinedLicenses.Where(x => x.ExpiryDateTimeString == license.ExpiryDateTimeString && DateTime.Today.AddDays(6) < x.QuarantinedEndDate) .AnyAsync();
        }

        private async Task<DateTime> GetQuarantinedLicenseEndDate(LicenseDto license)
        {
            // Uses the same filter as IsLicenseQuarantinedAsync. First throws if no entry matches,
            // so call this only after that check returns true.
            var quarantinedLicense = await _dataContext.QuarantinedLicenses.Where(x => x.ExpiryDateTimeString == license.ExpiryDateTimeString && DateTime.Today.AddDays(6) < x.QuarantinedEndDate).FirstAsync();
            return quarantinedLicense.QuarantinedEndDate;
        }
        /// <summary>
        /// Removes license path from User entity in database
        /// </summary>
        /// <param name="userId">The user ID.</param>
        /// <param name="licensesFolder">The license folder.</param>
        /// <returns>True if license is removed</returns>
        public async Task<bool> RemoveLicenseAsync(string userId, string licensesFolder)
        {
            // Get connected user to filename
            var user = await _dataContext.Users.Where(x => x.Id == userId).SingleOrDefaultAsync();

            // When the user has no licence, the DTO has Id 0 and a null expiry string, and the
            // Remove below then fails inside the try.
            var license = await GetLicenseAsync(user!.Id, licensesFolder);
            // Remove license path from user
            try
            {
                // Create quarantineLicense item
                QuarantinedLicense quarantinedLicense = new QuarantinedLicense() { ExpiryDateTimeString = license.ExpiryDateTimeString, QuarantinedStartDate = DateTime.Today, QuarantinedEndDate = DateTime.Today.AddDays(7) };
                await _dataContext.AddAsync<QuarantinedLicense>(quarantinedLicense);

                // Remove license file from database
                _dataContext.Licenses.Remove(new License { Id = license.Id });
                // The quarantine insert and the licence delete are saved together in one call.
                await _dataContext.SaveChangesAsync();
                _log.LogInformation("License removed from user " + user!.UserName);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, not thrown.
                _log.LogError(ex.Message, ex);
                return false;
            }
        }
    }
}
