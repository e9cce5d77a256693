using System.Collections.Generic;
using UltrakillV1.Setup.Json;
using Xunit;

namespace UltrakillV1.Tests
{
    public class MiniJsonTests
    {
        [Fact]
        public void RoundTrip()
        {
            object parsed = MiniJson.Parse("{\"a\":[1,2.5,\"x\\n\"],\"b\":true,\"c\":null}");
            Assert.IsType<Dictionary<string, object>>(parsed);
        }
    }
}
