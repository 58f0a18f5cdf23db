/*
 * Checks email syntax in two regex passes with timeouts: the domain part is first converted to its
 * ASCII form, then the whole address is matched against a loose pattern. Blank input, invalid
 * domains and timeouts all log and return false.
 */
using ZenneNo.Logger;
using Serilog;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZenneNo
{
    public class RegexHelper
    {
        private static ILogger m_Logger;

        static RegexHelper()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<RegexHelper>();
        }

        public static bool IsValidEmail(string email)
        {
            if (String.IsNullOrWhiteSpace(email))
            {
                m_Logger.Warning("IsValidEmail - Email value is null or whitespace");                
                return false;
            }

            try
            {
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException e)
            {
                m_Logger.Error($"{nameof(IsValidEmail)} - Time out exception {e}");
               
                return false;
            }
            catch (ArgumentException e)
            {
                m_Logger.Error($"{nameof(IsValidEmail)} - Arguement exception {e}");
               
                return false;
            };

            try
            {
                return Regex.IsMatch(email,
                      @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                      RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException e)
            {
                m_Logger.Error($"{nameof(IsValidEmail)} - Time out exception {e}");

                return false;
            }
        }

        private static string DomainMapper(Match match)
        {
            IdnMapping idn = new IdnMapping(); // use IdnMapping class to convert Unicode domain names. 
            string domainName = idn.GetAscii(match.Groups[2].Value); // Pull out and process domain name (throws ArgumentException on invalid)
            return match.Groups[1].Value + domainName;
        }
    }
}
