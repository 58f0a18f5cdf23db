/*
 * Decodes a JWT access token into a ClaimsPrincipal built from the token's claims, returning null
 * and logging when the text is not a readable token.
 */
using Serilog;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

using ZenneNo.Logger;

namespace ZenneNo
{
    public class JWTHelper
    {
        private static ILogger m_Logger = LauncherLoggerFactory.GetLogger<JWTHelper>();

        public static ClaimsPrincipal GetClaimPrincipalFromAccessToken(string token)
        {
            try
            {
                var handler = new JwtSecurityTokenHandler();
                // ReadJwtToken only decodes; no signature, lifetime or issuer check happens here.
                var securityToken = handler.ReadJwtToken(token);
                return new ClaimsPrincipal(new ClaimsIdentity(securityToken.Claims));
            }
            catch(Exception e)
            {
                m_Logger.Error($"{nameof(GetClaimPrincipalFromAccessToken)} - Error getting ClaimPrincipal : {e}");
                return null;
            }
        }
    }
}
