/*
 * Edits a comma-separated Tags string on hosts and vulnerabilities, for both the entity and the
 * DTO type. Each of the four types gets the same three steps: add, remove one, and remove the
 * status tags. Every method splits Tags on commas, changes the list, and joins it back with
 * commas, with no trimming, so " open" and "open" are different tags. Adding sorts the whole list,
 * while removing keeps the existing order. An empty or null Tags string is set directly by AddTag
 * and left untouched by the removals. Nothing prevents duplicates.
 */
using FenveTix.Entities;
using FenveTix.Helpers.EnumCollection;
using ServiceLayer.DTOs;
namespace ServiceLayer.Helpers;

public static class TagHelpers
{
    /// <summary>
    /// List.Sort uses the default string comparer and reorders every tag, not just the new one.
    /// "open,zeta" plus "beta" gives "beta,open,zeta", and adding "open" again gives
    /// "open,open,zeta".
    /// </summary>
    public static void AddTag(this HostDto host, string tag)
    {
        if (string.IsNullOrEmpty(host.Tags))
        {
            host.Tags = tag;
            return;
        }
        var list = host.Tags.Split(',').ToList();
        list.Add(tag);
        list.Sort();
        host.Tags = string.Join(",", list);
    }

    /// <summary>
    /// List.Remove deletes only the first exact, case-sensitive match. "a,b,a" without "a" becomes
    /// "b,a", and removing the only tag leaves "" rather than null.
    /// </summary>
    public static void RemoveTag(this HostDto host, string tag)
    {
        if (!string.IsNullOrEmpty(host.Tags))
        {
            var list = host.Tags.Split(',').ToList();
            list.Remove(tag);
            host.Tags = string.Join(",", list);
        }
    }

    /// <summary>
    /// Removes every entry equal, ignoring case, to the Tag enum names open, confirmed, reviewed or
    /// closed. "Open,critical,closed" becomes "critical".
    /// </summary>
    public static void RemoveStatusTags(this HostDto host)
    {
        if (!string.IsNullOrEmpty(host.Tags))
        {
            var list = host.Tags.Split(',').ToList();

            list.RemoveAll(t => t.Equals(Tag.open.ToString(), StringComparison.OrdinalIgnoreCase) ||
              t.Equals(Tag.confirmed.ToString(), StringComparison.OrdinalIgnoreCase) ||
              t.Equals(Tag.reviewed.ToString(), StringComparison.OrdinalIgnoreCase) ||
              t.Equals(Tag.closed.ToString(), StringComparison.OrdinalIgnoreCase));

            host.Tags = string.Join(",", list);
        }
    }
    /// <summary>
    /// Same steps as the HostDto overload, applied to the Host entity's Tags.
    /// </summary>
    public static void AddTag(this Host host, string tag)
    {
        if (string.IsNullOrEmpty(host.Tags))
        {
            host.Tags = tag;
            return;
        }
        var list = host.Tags.Split(',').ToList();
        list.Add(tag);
        list.Sort();
        host.Tags = string.Join(",", list);
    }

    public static void RemoveTag(this Host host, string tag)
    {
        if (!string.IsNullOrEmpty(host.Tags))
        {
            var list = host.Tags.Split(',').ToList();
            list.Remove(tag);
            host.Tags = string.Join(",", list);
        }
    }

    public static void RemoveStatusTags(this Host host)
    {
        if (!string.IsNullOrEmpty(host.Tags))
        {
            var list = host.Tags.Split(',').ToList();

            list.RemoveAll(t => t.Equals(Tag.open.ToString(), StringComparison.OrdinalIgnoreCase) ||
              t.Equals(Tag.confirmed.ToString(), StringComparison.OrdinalIgnoreCase) ||
              t.Equals(Tag.reviewed.ToString(), StringComparison.OrdinalIgnoreCase) ||
              t.Equals(Tag.closed.ToString(), StringComparison.OrdinalIgnoreCase));

            host.Tags = string.Join(",", list);
        }
    }





    /// <summary>
    /// Same add-then-sort steps as for hosts; "high" added to "open" gives "high,open".
    /// </summary>
    public static void AddTag(this VulnerabilityDto vulnerability, string tag)
    {
        if (string.IsNullOrEmpty(vulnerability.Tags))
        {
            vulnerability.Tags = tag;
            return;
        }
        var list = vulnerability.Tags.Split(',').ToList();
        list.Add(tag);
        list.Sort();
        vulnerability.Tags = string.Join(",", list);
    }

    public static void RemoveTag(this VulnerabilityDto vulnerability, string tag)
    {
        if (!string.IsNullOrEmpty(vulnerability.Tags))
        {
            var list = vulnerability.Tags.Split(',').ToList();
            list.Remove(tag);
            vulnerability.Tags = string.Join(",", list);
        }
    }

    /// <summary>
    /// Matching ignores case here, unlike RemoveTag, so "CLOSED" is removed as well.
    /// </summary>
    public static void RemoveStatusTags(this VulnerabilityDto vulnerability)
    {
        if (!string.IsNullOrEmpty(vulnerability.Tags))
        {
            var list = vulnerability.Tags.Split(',').ToList();

            list.RemoveAll(t => t.Equals(Tag.open.ToString(), StringComparison.OrdinalIgnoreCase) ||
            t.Equals(Tag.confirmed.ToString(), StringComparison.OrdinalIgnoreCase) ||
            t.Equals(Tag.reviewed.ToString(), StringComparison.OrdinalIgnoreCase) ||
            t.Equals(Tag.closed.ToString(), StringComparison.OrdinalIgnoreCase));

            vulnerability.Tags = string.Join(",", list);
        }
    }

    /// <summary>
    /// Entity twin of the VulnerabilityDto overload, with the same empty-string and sorting
    /// behaviour.
    /// </summary>
    public static void AddTag(this Vulnerability vulnerability, string tag)
    {
        if (string.IsNullOrEmpty(vulnerability.Tags))
        {
            vulnerability.Tags = tag;
            return;
        }
        var list = vulnerability.Tags.Split(',').ToList();
        list.Add(tag);
        list.Sort();
        vulnerability.Tags = string.Join(",", list);
    }

    public static void RemoveTag(this Vulnerability vulnerability, string tag)
    {
        if (!string.IsNullOrEmpty(vulnerability.Tags))
        {
            var list = vulnerability.Tags.Split(',').ToList();
            list.Remove(tag);
            vulnerability.Tags = string.Join(",", list);
        }
    }

    public static void RemoveStatusTags(this Vulnerability vulnerability)
    {
        if (!string.IsNullOrEmpty(vulnerability.Tags))
        {
            var list = vulnerability.Tags.Split(',').ToList();

            list.RemoveAll(t => t.Equals(Tag.open.ToString(), StringComparison.OrdinalIgnoreCase) ||
            t.Equals(Tag.confirmed.ToString(), StringComparison.OrdinalIgnoreCase) ||
            t.Equals(Tag.reviewed.ToString(), StringComparison.OrdinalIgnoreCase) ||
            t.Equals(Tag.closed.ToString(), StringComparison.OrdinalIgnoreCase));

            vulnerability.Tags = string.Join(",", list);
        }
    }
}
