using System;

namespace Zennetia.SyraLor.Transactional
{
    /// <summary>
    /// Makes sure a transaction is open for the lifetime of this object: one is begun if none is
    /// open, and that one is ended on dispose. A transaction that was already open is left alone.
    /// </summary>
    internal sealed class EnsureTransaction : IDisposable
    {
        private readonly TransactionalRepository repository;
        private readonly bool began;

        internal EnsureTransaction(TransactionalRepository repository)
        {
            this.repository = repository;
            if (!repository.InTransaction)
            {
                repository.BeginTransaction();
                began = true;
            }
        }

        public void Dispose()
        {
            if (began && repository.InTransaction)
                repository.EndTransaction();
        }
    }
}
