using System;
using System.Globalization;
using System.Linq;
using UltrakillV1.Setup.Json;

namespace UltrakillV1.Setup.Recipe
{
    /// <summary>
    /// One recipe step: an op writing the template object Target. Compared by reference, so two
    /// steps with equal values stay apart as dictionary keys.
    /// </summary>
    public sealed class RecipeStep
    {
        public string Op;
        public string Label;
        public long Target;
        public bool Optional;
        public SourceRef Source;
        public SourceRef Glow;
        /// <summary>The step's JSON object, holding the op's arguments.</summary>
        public object Args;

        /// <summary>An [r, g, b] array as floats, or null when absent.</summary>
        public float[] Color(string key) => MiniJson.Arr(Args, key)?.Select(v => Convert.ToSingle(v, CultureInfo.InvariantCulture)).ToArray();
        public double Num(string key, double fallback) => MiniJson.Num(Args, key, fallback);
        public string Str(string key) => MiniJson.Str(Args, key);
        /// <summary>A path id; written as a string in the file when it does not fit a double.</summary>
        public long Id(string key) => MiniJson.Long(Args, key);
    }
}
