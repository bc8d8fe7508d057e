using System;

[Flags]
public enum UserDataStore
{
    Local = 1,
    Server = 2,
    LocalAndServer = Local | Server
}
