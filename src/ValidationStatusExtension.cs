/*
 * Edits sets of ValidationStatus flags while keeping Valid apart from all other flags: setting
 * Valid clears the rest, and setting any other flag clears Valid.
 */
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
    public static class ValidationStatusExtension
    {
        // flag is set to the specified flag. In any cases, flag ValidationStatus.Valid has priority.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationStatus Set(this ValidationStatus state, ValidationStatus flag)
        {
            if (flag == ValidationStatus.Valid)
                return ValidationStatus.Valid;

            state |= flag;
            state = state.Unset(ValidationStatus.Valid);

            return state;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ValidationStatus Unset(this ValidationStatus state, ValidationStatus flag)
        {
            // Clears every bit of flag and keeps the rest; clearing a flag that is not set changes
            // nothing.
            state &= ~flag;

            return state;
        }
    }
}
