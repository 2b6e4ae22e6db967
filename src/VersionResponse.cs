/*
 * Serializable holder for a single Version string, which is null until set.
 */
using System;

[Serializable]
public class VersionResponse
{
    public VersionResponse()
    {
    }

    public string Version { get; set; }
}
