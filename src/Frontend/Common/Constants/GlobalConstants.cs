using System.Security.Claims;

namespace AdIntegration.Frontend.Common.Constants;

public static class GlobalConstants
{
    public static class Policies
    {
        public const string IsAdmin = "IsAdmin";
        public const string IsUser = "IsUser";
        public const string CanForward = "CanForward";
    }

    public static class Claims
    {
        /// <summary>
        /// A principal carrying this claim is not forwarded to the target application.
        /// </summary>
        public static readonly Claim DisableAuthForward = new("internal", "disable-forward");
    }
}
