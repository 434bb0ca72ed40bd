/*
 * Carries a progress percentage and an arbitrary user-state object as event data; both are set
 * once by the constructor and exposed read-only.
 */
using System.Runtime.CompilerServices;

namespace System.ComponentModel
{
    public class ProgressChangedEventArgs : EventArgs
    {
        private int progressPercentage;
        private object userState;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProgressChangedEventArgs(
            int progressPercentage,
            object userState
        )
        {
            // The percentage is stored without a range check, so 150 stays 150.
            this.progressPercentage = progressPercentage;
            this.userState = userState;
        }

        public int ProgressPercentage { [MethodImpl(MethodImplOptions.NoInlining)] get => progressPercentage; }

        public object UserState { [MethodImpl(MethodImplOptions.NoInlining)] get => userState; }
    }
}
