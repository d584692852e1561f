/*
 * Fetches a plain-text changelog over HTTP, parses it into version entries, stores the versions
 * not yet in AvailableUpdates, then reports whether the highest stored version is newer than the
 * running one. CheckIfNewVersionsAreAvailable drives that sequence: download, ParseChangeLog,
 * InsertAvailableUpdatesIntoDatabaseAsync, GetAvailableUpdatesLatestVersionNumberAsync. The
 * changelog location comes from the UpdateChangelogAddress setting, with a built-in fallback. The
 * download, storage and lookup steps catch their own failures and answer with false or null
 * instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using ServiceLayer.Updater;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ServiceLayer.Services
{
    public class UpdaterService : IUpdaterService
    {
        private readonly ILogger<UpdaterService> _logger;
        private readonly DataContext _dataContext;
        private readonly string _changelogAddress;

        public UpdaterService(ILogger<UpdaterService> logger, DataContext dataContext, IConfiguration config)
        {
            _logger = logger;
            _dataContext = dataContext;
            _changelogAddress = config["UpdateChangelogAddress"] ?? @"https://updates.example/portal_changelog.txt";
        }

        public async Task<bool> CheckIfNewVersionsAreAvailable()
        {
            try
            {
                _logger.LogInformation("Checking for available updates");

                // The three-second timeout keeps an unreachable server from stalling the caller; a
                // timeout, like any other failure in this block, ends in false.
                using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
                var response = await httpClient.GetByteArrayAsync(_changelogAddress);
                var content = Encoding.UTF8.GetString(response);
                var availableVersions = ParseChangeLog(content);

                await InsertAvailableUpdatesIntoDatabaseAsync(availableVersions);
                // The latest version is read back from the database, so versions stored by earlier
                // checks count as well as those just fetched.
                var latestVersion = await GetAvailableUpdatesLatestVersionNumberAsync();

                return latestVersion != null && VersionHelpers.IsCurrentVersionOlderThanLatestVersion(VersionHelpers.Version, latestVersion);
            }
            catch (Exception)
            {
                _logger.LogInformation("Could not check for available updates");
                return false;
            }
        }

        /// <summary>
        /// Each entry starts with "[version]", takes the text between the first dash and the next
        /// CRLF as its release date, and runs up to the next "[". For "[2.1] -
        /// alpha\r\nFix\r\n[2.0] - beta\r\nInit" the first pass yields Version "2.1", ReleaseDate
        /// "alpha" and Description "[2.1] - alpha\r\nFix", header included. The offset then jumps
        /// to "[2.0]", whose entry runs to the end, and a nextIndex of -1 stops the loop.
        /// </summary>
        public List<AvailableVersion> ParseChangeLog(string changeLog)
        {
            var entryStart = @"[";
            var versionEnd = @"]";
            var nextEntryStart = @"[";
            int offset = 0;

            List<AvailableVersion> availableVersions = new List<AvailableVersion>();
            int index = 0;
            int nextIndex = 0;
            var dash = "-";
            var newLine = "\r\n";

            while (nextIndex != -1 && index != -1)
            {
                index = changeLog.IndexOf(entryStart, offset);
                int versionEndIndex = changeLog.IndexOf(versionEnd, offset);
                // With no "[" or no "]" left there is no further entry.
                if (index == -1 || versionEndIndex == -1)
                {
                    break;
                }
                nextIndex = changeLog.IndexOf(nextEntryStart, versionEndIndex);
                var dashIndex = changeLog.IndexOf(dash, index);
                var newLineIndex = changeLog.IndexOf(newLine, index);

                var completionTimeString = string.Empty;
                try
                {
                    // With no CRLF after the entry start, newLineIndex is -1, the length goes
                    // negative and Substring throws, so the date becomes "N/A".
                    completionTimeString = changeLog.Substring(dashIndex + dash.Length, newLineIndex - (dashIndex + dash.Length));
                }
                catch (Exception)
                {
                    completionTimeString = "N/A";
                }

                offset = nextIndex;
                if (index != -1)
                {
                    string result = changeLog.Substring(index + entryStart.Length, versionEndIndex - (index + entryStart.Length));
                    string remainingText;
                    if (nextIndex == -1)
                    {
                        remainingText = changeLog.Substring(index);

                    }
                    else
                    {
                        remainingText = changeLog.Substring(index, nextIndex - index);

                    }
                    availableVersions.Add(new AvailableVersion { Version = result, ReleaseDate = completionTimeString.Trim(), Description = remainingText.Trim() });

                }
            }

            return availableVersions;
        }

        /// <summary>
        /// Existing rows are loaded once, and each new version is saved on its own. A failure part
        /// way keeps the entries saved before it and returns false.
        /// </summary>
        public async Task<bool> InsertAvailableUpdatesIntoDatabaseAsync(List<AvailableVersion> availableVersions)
        {
            try
            {
                var availableUpdatesInDatabase = await _dataContext.AvailableUpdates.ToListAsync();
                foreach (var availableVersion in availableVersions)
                {
                    if (!availableUpdatesInDatabase.Any(x => x.Version == availableVersion.Version))
                    {
                        var availableUpdateEntity = new AvailableUpdate
                        {
                            Version = availableVersion.Version,
                            ReleaseDate = availableVersion.ReleaseDate,
                            Text = availableVersion.Description
                        };

                        _dataContext.AvailableUpdates.Add(availableUpdateEntity);
                        await _dataContext.SaveChangesAsync();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Could not store the available updates");
                return false;
            }
        }

        /// <summary>
        /// System.Version compares each component numerically, so "1.10" ranks above "1.9". With no
        /// rows the result is "0.0.0", and a stored version that Version cannot parse throws, which
        /// yields null.
        /// </summary>
        public async Task<string> GetAvailableUpdatesLatestVersionNumberAsync()
        {
            try
            {
                var availableUpdatesInDatabase = await _dataContext.AvailableUpdates.ToListAsync();
                Version latestVersion = new Version("0.0.0");
                Version version = new Version("0.0.0");
                foreach (var item in availableUpdatesInDatabase)
                {
                    version = new Version(item.Version);
                    if (latestVersion.CompareTo(version) < 0)
                    {
                        latestVersion = version;
                    }
                }
                return latestVersion.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
