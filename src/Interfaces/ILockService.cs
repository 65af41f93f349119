using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;

namespace LuggageBox.BasicStructure.Interfaces
{
    /// <summary>
    /// The OnController callbacks fire with the controller id when a controller stops or starts
    /// responding.
    /// </summary>
    public interface ILockService
    {
        Action<Guid> OnControllerNotWorks { get; set; }
        Action<Guid> OnControllerWorks { get; set; }
        /// <summary>
        /// Retries up to numberAttempts times, three by default.
        /// </summary>
        Task<bool> Open(Guid lockId, int numberAttempts = 3);
        Task<bool> OpenAsync(Lock _lock, int numberAttempts = 3);
        /// <summary>
        /// Get a list of locks whose controllers are working or will be available soon
        /// </summary>
        Task<IEnumerable<Lock>> GetLockList();
        /// <summary>
        /// Receive a list of locks not tied to a box whose controllers are working or will be available soon
        /// </summary>
        Task<IEnumerable<LockExt>> GetNotUsedLockList();

        Task<bool> LockStatusListenerStart();

        /// <summary>
        /// Finds locks through the slave id of their controller.
        /// </summary>
        Task<IEnumerable<LockExt>> GetLocksBySlaveId(int slaveid);

        Task<LockExt> GetLockById(Guid lockId);
    }
}
