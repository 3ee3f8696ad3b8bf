using System;

/// <summary>
/// The keys of the collectables found so far.
/// </summary>
public interface ICollectableProgress
{
    event Action<string> OnProgressReported;
    void StoreKey(string key);
    bool HasKey(string key);
}
