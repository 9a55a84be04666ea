/// <summary>
/// The server environment; its name prefixes the Photon app version.
/// </summary>
public enum EnvironmentName
{
    Prod
}
