namespace AdIntegration.Backend.Security;

/// <summary>
/// The user of the current HTTP request.
/// </summary>
public interface IBackendUserInfoProvider : IUserInfoProvider;
