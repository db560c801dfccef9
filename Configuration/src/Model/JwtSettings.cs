/*
 * Holds access and refresh token lifetimes, configured in minutes.
 */
using System;

namespace Configuration.Model
{
    public class JwtSettings
    {
        public TimeSpan AccessTokenLifeTime { get; set; }

        public TimeSpan RefreshTokenLifeTime { get; set; }
    }
}
