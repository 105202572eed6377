/*
 * Builds wiki-markup text that documents each member of an enum. Members are sorted by name and
 * grouped under a section header taken from the second underscore-separated segment of the name.
 * Each entry reads its title and detail from ProblemDetailAttribute and adds text from
 * ProblemDetailInformationAttribute when that attribute is present.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Zalnetec.ResultObjects.ProblemDetails
{
    public static class DocumentationGenerator
    {
        public static string GenerateDocumentation<TEnum>(bool forceAttribute) where TEnum : Enum
        {
            StringBuilder sb = new StringBuilder();

            // Sorting is by full name, so the same category can appear twice: admin_auth_a,
            // admin_user_b, manager_auth_c produce the headers auth, user, auth.
            var errorCodes = Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(x => x.ToString()).OrderBy(code => code);

            string category = "";

            foreach (var code in errorCodes)
            {
                // A member name without an underscore makes index 1 fall outside the array and
                // throws.
                string currentCategory = code.Split('_')[1];
                if (category != currentCategory)
                {
                    category = currentCategory;
                    // The header is written before the attribute check, so a category whose
                    // members are all skipped still gets an empty section.
                    sb.AppendLine("==" + category + "==");
                }

                var attr = typeof(TEnum).GetField(code).GetCustomAttribute<ProblemDetailAttribute>(true);
                if (attr == null)
                {
                    if (forceAttribute)
                        throw new Exception($"ProblemDetailAttribute not found for {code}");
                    else
                        continue;
                }

                sb.AppendLine("===" + attr.Title + "===");
                // The anchor id is the member name, which is the fragment that
                // ProblemDetail.GetTypeForMessageKey appends to its link.
                sb.AppendLine($"'''Fehlercode:''' <code id=\"{code}\">{code}</code>");
                sb.AppendLine("");
                sb.AppendLine("'''Details:''' " + attr.Detail);

                var infoAttribute = typeof(TEnum).GetField(code).GetCustomAttribute<ProblemDetailInformationAttribute>(true);

                if (infoAttribute != null)
                {
                    sb.AppendLine("");
                    sb.AppendLine("'''Informationen:''' " + infoAttribute.Information);
                }
            }

            return sb.ToString();
        }
    }
}
