/*
 * Exposes a progress reporter and a way to reset its cancellation token.
 */
using System;

namespace DralaNia.ViewModel
{
    public interface IResetableProgress
    {
        IProgress<ProgressInfo> ProgressInterface { get; }

        void ResetCancelToken();
    }
}
