/// <summary>How a port's or client's mode, state or policy changes.</summary>
internal enum ChangeKind
{
}
