namespace SwBot.Daemon.Contracts;

// Add one action row at the top level (ParentId null) or into a compound's children (ParentId set).
public sealed record AddActionRequest(string Kind, string? ParentId = null);
