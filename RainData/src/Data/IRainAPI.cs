/*
 * Read-only identity, auth, version and language values supplied by an API client.
 */
using System;

namespace Rain.Data
{
    public interface IRainAPI
    {
        long UserID { get; }
        string Auth { get; }
        string Version { get; }
        string Language { get; }
    }
}
