using Xunit;
namespace BelviLix.Tests { public class SmokeTests { [Fact] public void Runs() { Assert.True(true); } } }
