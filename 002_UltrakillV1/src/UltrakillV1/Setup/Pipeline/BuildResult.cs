using System;
using System.Collections.Generic;
using System.Threading;

namespace UltrakillV1.Setup.Pipeline
{
    /// <summary>What the builder tells its caller while it runs; every member defaults to a no-op.</summary>
    public sealed class BuildProgress
    {
        /// <summary>Fraction done (0..1) and the stage key shown to the player.</summary>
        public Action<double, string> Report = (fraction, stage) => { };
        public Action<string> Log = _ => { };
        public CancellationToken Cancel;
    }

    public sealed class BuildResult
    {
        public bool Success;
        /// <summary>A setup.error.* key of SetupText when the build failed.</summary>
        public string ErrorKey;
        public string ErrorDetail;
        public string GameUnityVersion;
        public readonly List<string> Warnings = new List<string>();
        /// <summary>Sources whose content differs from the recipe's ULTRAKILL version.</summary>
        public int ChangedSources;
        public int SkippedOptional;
    }

    /// <summary>A setup failure the player is shown: Key is a setup.error.* key of SetupText.</summary>
    public sealed class SetupException : Exception
    {
        public string Key { get; }

        public SetupException(string key, string message, Exception inner = null) : base(message, inner)
        {
            Key = key;
        }
    }
}
