/*
 * Declares three marker attributes nested in Attributes. Each one carries an Obsolete message, so
 * placing it on code makes the build warn with that message.
 */
using System;

namespace LayerManager.Helpers
{
    internal class Attributes
    {
        public Attributes() { }
        [Obsolete("Refactor is needed here")]
        public class MustRefactor : Attribute
        {
            public MustRefactor() { }
        }
        [Obsolete("Try removing some arguments")]
        public class TooManyArgs : Attribute
        {
            public TooManyArgs() { }
        }
        [Obsolete("Implementation must be continued here")]
        public class NotImplemented : Attribute
        {
            public NotImplemented() { }
        }
    }
}
