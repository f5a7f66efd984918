namespace Shared;

/// <summary>
/// Storage of the App-Protection usage DWORD. Read gives null when no value is stored.
/// </summary>
internal interface ILasAppProtectionUsageStore
{
    long? Read();

    void Write(long value);
}
