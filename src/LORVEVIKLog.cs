/*
 * Serializable record of one logged exception: file, class, method, line, device, user, timestamp
 * and extra info, all held as strings.
 */
using System;

[Serializable]
public class LORVEVIKLog
{
    public string FileName;

    public string ClassName;

    public string ExceptionString;

    public string LineNumber;

    public string DeviceType;

    public string Username;
   
    public string Method;

    public string TimeStamp;

    public string AdditionalInfo;

    public LORVEVIKLog()
    {
    }
}
