/*
 * Three empty marker attributes nested in Attributes. Each is itself marked Obsolete, so applying
 * any of them makes the build warn with its message wherever the marker is used.
 */
using System;

namespace LayerManagerUI.Helpers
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
        public class TooManyArgs : Attribute // Too many arguments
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
