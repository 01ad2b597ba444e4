namespace SwBot.Daemon.Contracts;

// A section bucket on the release-notes page: Features, Bugs, Alert, Other.
public enum ReleaseNotesKind
{
    Features,

    Bugs,

    Alert,

    Other,
}
