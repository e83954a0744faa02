// Stand-in for the GALREVAN framework's string and id helpers (GALREVAN.Framework.Common.Utils, GuidUtils); not the maker's code.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GALREVAN.Framework.Common
{
    public static class Utils
    {
        /// <summary>Strips Vietnamese (and other) diacritics: "Đường Hà Nội" → "Duong Ha Noi".</summary>
        public static string RemoveVietnameseSign(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

            var decomposed = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposed.Length);
            foreach (var c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                sb.Append(c switch { 'đ' => 'd', 'Đ' => 'D', _ => c });
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>Keeps letters and digits only.</summary>
        public static string RemoveSpecialCharacters(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return new string(text.Where(char.IsLetterOrDigit).ToArray());
        }
    }

    public static class GuidUtils
    {
        /// <summary>Deterministic: the MD5 of the UTF-8 text as a Guid (same text, same Guid).</summary>
        public static Guid GenerateGuidFromString(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));
            return new Guid(hash);
        }
    }
}
