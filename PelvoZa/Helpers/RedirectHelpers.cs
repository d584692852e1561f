/*
 * Supplies fixed, app-relative URL paths grouped by area, presumably for callers to redirect to
 * after an action. Each nested static class holds one area's targets as read-only properties that
 * return string literals. Nothing is computed, no state is kept, and there is no call order to
 * respect. Changing a literal changes the target for every caller that reads that property.
 */
using System;
using System.Collections.Generic;

namespace PelvoZa.Helpers
{
    public static class RedirectHelpers
    {
        /// <summary>
        /// Most of these paths follow the pattern "/Area/Action", and each path starts with a
        /// slash, so it resolves from the site root rather than from the current page.
        /// </summary>
        public static class ProjectRedirects
        {
            public static string List { get { return "/Projects/List"; } }
            public static string View { get { return "/Projects/View"; } }
            public static string Select { get { return "/Projects/Select"; } }
        }
        public static class AssessmentsRedirects
        {
            public static string List { get { return "/Assessments/List"; } }
            public static string View { get { return "/Assessments/View"; } }
            public static string Select { get { return "/Assessments/Select"; } }
            public static string ChangePreviousAssessment { get { return "/Assessments/ChangePreviousAssessment"; } }
        }
        public static class ScansRedirects
        {
            public static string List { get { return "/Scans/List"; } }
            public static string View { get { return "/Scans/View"; } }
        }
        public static class HostsRedirects
        {
            public static string List { get { return "/Hosts/List"; } }
            public static string View { get { return "/Hosts/View"; } }
        }
        public static class VulnerabilitiesRedirects
        {
            public static string List { get { return "/Vulnerabilities/List"; } }
            public static string View { get { return "/Vulnerabilities/View"; } }
        }
        /// <summary>
        /// These paths sit one level deeper, under "/Report/Templates", so the area segment is not
        /// just the class name.
        /// </summary>
        public static class TemplatesRedirects
        {
            public static string Convert { get { return "/Report/Templates/Convert"; } }
            public static string List { get { return "/Report/Templates/List"; } }
            public static string View { get { return "/Report/Templates/View"; } }
            public static string Edit { get { return "/Report/Templates/Edit"; } }
            public static string AddRemoveFavorite { get { return "/Report/Templates/AddRemoveFavorite"; } }
        }
        public static class ImportRedirects
        {
            public static string Index { get { return "/Import/Index"; } }
        }
        public static class ExportRedirects
        {
            public static string Index { get { return "/Export/Index"; } }
            /// <summary>
            /// The property is named ExcelExport, but the path ends in "Excel", so the name cannot
            /// be used to rebuild the path.
            /// </summary>
            public static string ExcelExport { get { return "/Export/Excel"; } }

        }
        /// <summary>
        /// This path nests under "/Export", the same prefix that ExportRedirects uses.
        /// </summary>
        public static class ExcelExportProfileRedirects
        {
            public static string List { get { return "/Export/ExcelExportProfile/List"; } }
        }
        public static class UserRedirects
        {
            public static string Register { get { return "/User/Register"; } }
            public static string Manage { get { return "/User/Manage"; } }
        }

        public static class TransformsRedirects
        {
            public static string List { get { return "/Transforms/List"; } }
            public static string View { get { return "/Transforms/View"; } }
            public static string Select { get { return "/Transforms/Select"; } }
            public static string ListAvailableTextRewrites { get { return "/Transforms/ListAvailableTextRewrites"; } }
        }
        /// <summary>
        /// Text rewrites are addressed beneath "/Transforms/TextRewrites", a sub-area of the
        /// transforms paths above.
        /// </summary>
        public static class TransformsTextRewritesRedirects
        {
            public static string List { get { return "/Transforms/TextRewrites/List"; } }
            public static string View { get { return "/Transforms/TextRewrites/View"; } }
        }
        public static class ProjectTransformsRedirects
        {
            public static string List { get { return "/ProjectTransforms/List"; } }
            public static string Search { get { return "/ProjectTransforms/Search"; } }
        }
        /// <summary>
        /// The path prefix here is "/HostsDiscovery", which does not match the class name, so
        /// searching for "ProjectHosts" will not find these routes.
        /// </summary>
        public static class ProjectHostsRedirects
        {
            public static string List { get { return "/HostsDiscovery/List"; } }
            public static string View { get { return "/HostsDiscovery/View"; } }
        }

    }
}
