/*
 * Authenticates Web API requests that carry a Bearer token before passing them down the handler
 * chain. The token is first validated against a base64 symmetric key from configuration. If that
 * throws or gives no authenticated identity, it is validated against the RSA key held by the
 * shared KeyService, which is loaded on first need. A successful validation sets the request
 * context principal. Validation errors are only logged, so each return forwards the request,
 * authenticated or not.
 */
namespace Renrilix.Partners.Api.Handlers {
    using System;
    using System.IdentityModel.Tokens.Jwt;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    using Renrilix.Partners.Domain.DbStore.Jwt;

    using JwtAuthForWebAPI;

    using Infrastructure.Log4Net;

    using Microsoft.IdentityModel.Tokens;

    public class JwtSecurityHandler : DelegatingHandler {
        private readonly KeyService _keyService;
        private readonly ILogService _logService;

        public JwtSecurityHandler(KeyService keyService, ILogService logService) {
            this._keyService = keyService;
            this._logService = logService;
        }


        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
            // Requests without a token parameter, or whose scheme is not exactly "Bearer"
            // (case-sensitive), skip validation entirely.
            if (request?.Headers?.Authorization?.Parameter == null || request.Headers.Authorization.Scheme != "Bearer") {
                return await this.SendBaseAsync(request, cancellationToken);
            }

            var jwtToken = request.Headers?.Authorization?.Parameter;

            var jwtHandler = new JwtSecurityTokenHandler();
            // The RSA key lives on the injected KeyService, so one successful read serves all
            // later requests; a null key triggers another read on the next bearer request.
            if (this._keyService.RsaKey == null) {
                this._logService.Info("key for bearer token");
                await this._keyService.ReadRsaKeyAsync();
            }

            // Without an RSA key the request is forwarded with no validation at all, not even
            // against the symmetric key.
            if (this._keyService.RsaKey == null) {
                return await this.SendBaseAsync(request, cancellationToken);
            }

            var configurationReader = new ConfigurationReader();
            var key                 = new SymmetricSecurityKey(Convert.FromBase64String(configurationReader.SymmetricKey));

            // Issuer and audience are not checked; a token without an expiry is rejected, and
            // signature and lifetime use the library's default checks.
            var validationParameters = new TokenValidationParameters {
                                                                         RequireExpirationTime = true,
                                                                         ValidateIssuer        = false,
                                                                         ValidateAudience      = false,
                                                                         IssuerSigningKey      = key
                                                                     };

            ClaimsPrincipal principal = null;
            SecurityToken   validatedToken;

            try {
                // The inner catch swallows a symmetric-key failure so the RSA attempt below can
                // still run.
                try {
                    principal                             = jwtHandler.ValidateToken(jwtToken, validationParameters, out validatedToken);
                    request.GetRequestContext().Principal = principal;
                }
                catch (Exception ex) {
                    this._logService.Error(ex.Message);
                }

                // Reached when the symmetric attempt threw or produced an unauthenticated
                // identity.
                if (principal == null || !(principal.Identity?.IsAuthenticated ?? false)) {
                    var jwtSecurityTokenHandler = new JwtSecurityTokenHandler();

                    var rsaValidationParameters = new TokenValidationParameters {
                                                                                  RequireExpirationTime = true,
                                                                                  ValidateIssuer        = false,
                                                                                  ValidateAudience      = false,
                                                                                  IssuerSigningKey      = this._keyService.RsaKey
                                                                              };
                    // A failure here throws to the outer catches, so the request context principal
                    // keeps whatever it held before.
                    principal = jwtSecurityTokenHandler.ValidateToken(jwtToken, rsaValidationParameters, out validatedToken);
                    if (principal != null) {
                        request.GetRequestContext().Principal = principal;
                    }
                }
            }
            catch (SecurityTokenInvalidSignatureException inex) {
                this._logService.Error(inex.Message);
            }
            catch (Exception e) {
                this._logService.Error(e.Message);
            }

            return await this.SendBaseAsync(request, cancellationToken);
        }

        /// <summary>
        /// Writes the principal to both HttpContext.Current.User and Thread.CurrentPrincipal and
        /// always reports true.
        /// </summary>
        private bool SetPrincipal(ClaimsPrincipal principal) {
            HttpContext.Current.User = principal;
            Thread.CurrentPrincipal  = principal;
            return true;
        }

        private string ClaimValue(ClaimsPrincipal claimsPrincipal, string claimName) {
            // Returns the value of the first claim whose type matches case-insensitively; a null
            // principal or no match gives null.
            var claim = claimsPrincipal?.Claims.FirstOrDefault(cl => string.Equals(cl.Type, claimName, StringComparison.InvariantCultureIgnoreCase));
            return claim?.Value;
        }

        private string ClaimValue(ClaimsIdentity claimsPrincipal, string claimName) {
            var claim = claimsPrincipal?.Claims.FirstOrDefault(cl => string.Equals(cl.Type, claimName, StringComparison.InvariantCultureIgnoreCase));
            return claim?.Value;
        }

        /// <summary>
        /// Forwards the request to the inner handler of the chain.
        /// </summary>
        private Task<HttpResponseMessage> SendBaseAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
            return base.SendAsync(request, cancellationToken);
        }
    }
}
