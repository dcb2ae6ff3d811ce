/// <summary>The authorisation state a client reports when it identifies itself.</summary>
internal enum AuthState
{
    Identified
}
