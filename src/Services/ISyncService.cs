/*
 * Exposes one read-only flag, hasInitialized, for checking readiness.
 */
using UnityEngine;

namespace Services
{
    public interface ISyncService
    {
        bool hasInitialized { get; }
    }
}
