// Stand-in for PsLib's Contract: assertion helper and the text pieces used to lay out log messages.
using System;

namespace ElteLix.PsLib
{
    public static class Contract
    {
        /// <summary>Line break followed by a tab, used to indent continuation lines of a log entry.</summary>
        public const string kBrLineTab = "\r\n\t";

        /// <summary>Throws when the condition does not hold.</summary>
        public static void Assert(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("Assertion failed.");
        }

        [ThreadStatic] static int assertBlockDepth;

        /// <summary>Starts a block of asserts that state one condition together; blocks nest.</summary>
        public static void beginAssert() => assertBlockDepth++;

        /// <summary>Ends the block; an end without a begin is itself a failed assertion.</summary>
        public static void endAssert()
        {
            Assert(assertBlockDepth > 0);
            assertBlockDepth--;
        }
    }
}
