/*
 * Builds every log and page message from the enums, so the same event reads the same on every
 * page. Each int overload turns the ID into text and calls its string overload. Words turns an
 * enum name into a capitalised phrase, which the templates lower-case for the object.
 */
using System.Text.RegularExpressions;

namespace PelvoZa.Helpers
{
    /// <summary>
    /// The messages pages log and show about what they do.
    /// </summary>
    public static class LoggingHelpers
    {
        public enum ObjectType { Assessment, Host, Vulnerability, Template, ExcelExportProfile, Exporter, User, Project }

        public enum OperationType { Load, View, Add, Edit, Delete, Select, Close, Convert, AddRemoveFavorite, PasswordReset, IdentifyNewAndDecommissionedHosts, IdentifyNewAndFixedVulnerabilities }

        public enum OperationStatus { Running, Successful, Failed }

        public static string InfoLoadingPage(string page, string details)
        {
            return $"Loading page {page}. {details}";
        }

        public static string ErrorObjectCouldNotBeFound(int id, ObjectType objectType)
        {
            return ErrorObjectCouldNotBeFound(id.ToString(), objectType);
        }

        public static string ErrorObjectCouldNotBeFound(string id, ObjectType objectType)
        {
            return $"{Words(objectType)} with ID {id} could not be found.";
        }

        public static string ErrorInvalidModelState(int id, ObjectType objectType, OperationType operationType)
        {
            return ErrorInvalidModelState(id.ToString(), objectType, operationType);
        }

        public static string ErrorInvalidModelState(string id, ObjectType objectType, OperationType operationType)
        {
            // ("3", ExcelExportProfile, Edit) gives "Edit excel export profile with ID 3: the
            // entered values are not valid."
            return $"{Words(operationType)} {Words(objectType).ToLower()} with ID {id}: the entered values are not valid.";
        }

        /// <summary>
        /// For example "Delete assessment with ID 5: successful."
        /// </summary>
        public static string InfoActionOnObject(int id, ObjectType objectType, OperationType operationType, OperationStatus operationStatus)
        {
            return InfoActionOnObject(id.ToString(), objectType, operationType, operationStatus);
        }

        public static string InfoActionOnObject(string id, ObjectType objectType, OperationType operationType, OperationStatus operationStatus)
        {
            // Only the status name is lower-cased whole, so Failed ends the message with
            // "failed.".
            return $"{Words(operationType)} {Words(objectType).ToLower()} with ID {id}: {operationStatus.ToString().ToLower()}.";
        }

        /// <summary>
        /// "IdentifyNewAndFixedVulnerabilities" reads "Identify new and fixed vulnerabilities".
        /// </summary>
        private static string Words(Enum value)
        {
            // The lookarounds insert a space only where a lowercase letter meets an uppercase one.
            // "AddRemoveFavorite" becomes "add remove favorite", and the next line capitalises it.
            var words = Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " ").ToLower();
            // words is never empty, since an enum value's name, or its number when undefined, has
            // at least one character.
            return char.ToUpper(words[0]) + words.Substring(1);
        }
    }
}
