using System;
using Xunit;

namespace PrinterPreferenceCli.Tests
{
    public class SetMemberTests
    {
        private sealed class Target
        {
            public int? Copies { get; set; }
            public int Count;
            public string Name { get; set; } = "kept";
        }

        [Fact]
        public void Only_given_values_are_assigned()
        {
            var target = new Target { Copies = 2, Count = 5 };

            target.SetIfNotNull(t => t.Copies, (int?) null);
            target.SetIfNotNull(t => t.Name, (string) null);
            target.SetIfNotNull(t => t.Count, (int?) null);
            Assert.Equal(2, target.Copies);
            Assert.Equal("kept", target.Name);
            Assert.Equal(5, target.Count);

            target.SetIfNotNull(t => t.Copies, (int?) 3);
            target.SetIfNotNull(t => t.Name, "set");
            target.SetIfNotNull(t => t.Count, 0);
            Assert.Equal(3, target.Copies);
            Assert.Equal("set", target.Name);
            Assert.Equal(0, target.Count);
        }

        [Fact]
        public void A_body_that_is_no_member_throws()
        {
            var target = new Target();

            Assert.Throws<InvalidOperationException>(() => target.SetIfNotNull(t => t.Name + "!", "x"));
        }
    }
}
