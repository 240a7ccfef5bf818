namespace AdIntegration.Backend.Security;

/// <summary>
/// The user of the current Blazor circuit.
/// </summary>
public interface IFrontendUserInfoProvider : IUserInfoProvider;
