/*
 * Parses one document that mixes escapes, exponents, a repeated key and a long id held as a
 * string, then writes it back and checks the exact text. It also checks that a second round trip
 * gives the same text and that trailing text or a trailing comma throws.
 */
using System;
using System.Collections.Generic;
using UltrakillV1.Setup.Json;
using Xunit;

namespace UltrakillV1.Tests
{
    public class MiniJsonTests
    {
        [Fact]
        public void RoundTripsWithItsNumberAndStringRules()
        {
            var parsed = MiniJson.Parse(" {\"a\": [1, 2.5e1, -0.1], \"s\": \"q\\\"\\\\\\/\\n\\u0041\\u0001\", \"b\": true, \"n\": null, \"id\": \"76561198000000001\", \"a\": [1, 2.5e1, -0.1]} ");
            var obj = Assert.IsType<Dictionary<string, object>>(parsed);
            Assert.Equal(new List<object> { 1.0, 25.0, -0.1 }, MiniJson.Arr(parsed, "a"));
            Assert.Equal("q\"\\/\nA\u0001", obj["s"]);
            Assert.Equal(76561198000000001L, MiniJson.Long(parsed, "id"));
            Assert.True(MiniJson.Bool(parsed, "b"));
            Assert.Null(obj["n"]);

            string written = MiniJson.Write(parsed, false);
            Assert.Equal("{\"a\":[1, 25, -0.1],\"s\":\"q\\\"\\\\/\\nA\\u0001\",\"b\":true,\"n\":null,\"id\":\"76561198000000001\"}", written);
            Assert.Equal(written, MiniJson.Write(MiniJson.Parse(MiniJson.Write(parsed)), false));
            Assert.Equal("[3, 4, 0.5]", MiniJson.Write(new List<object> { 3, 4L, 0.5f }));

            Assert.Throws<FormatException>(() => MiniJson.Parse("{\"a\":1} x"));
            Assert.Throws<FormatException>(() => MiniJson.Parse("[1,]"));
        }
    }
}
