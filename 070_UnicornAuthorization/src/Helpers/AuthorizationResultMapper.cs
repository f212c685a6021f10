/*
 * Copies the token fields of an authorization response or a refresh response onto an existing
 * AuthorizationResult. Both overloads fill the same four fields and leave Username as it was.
 */
using System;
using Unicorn.AccountsApi.Client.Models.Dto;
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Helpers
{
    public class AuthorizationResultMapper : IAuthorizationResultMapper
    {
        public void Map(AuthorizationResult result, AuthorizationResponse response)
        {
            result.AuthorizationToken = response.AuthorizationToken;
            result.TokenType = response.TokenType;
            // ExpiresIn is a lifetime in seconds relative to receipt, so it is turned into an
            // absolute UTC time here; ExpiresIn 3600 received at 10:00 UTC gives 11:00 UTC.
            result.ExpiresUTC = DateTime.UtcNow.AddSeconds(response.ExpiresIn);
            result.RefreshToken = response.RefreshToken;
        }

        public void Map(AuthorizationResult result, RefreshAuthorizationResponse response)
        {
            result.AuthorizationToken = response.AuthorizationToken;
            result.TokenType = response.TokenType;
            result.ExpiresUTC = DateTime.UtcNow.AddSeconds(response.ExpiresIn);
            result.RefreshToken = response.RefreshToken;
        }
   }
}
