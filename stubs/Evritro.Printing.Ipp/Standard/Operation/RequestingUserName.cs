// Stand-in for the maker's IPP library: the "requesting-user-name" operation attribute.
namespace Evritro.Printing.Ipp.Standard.Operation
{
    public class RequestingUserName
    {
        private RequestingUserName(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static explicit operator RequestingUserName(string value) => value == null ? null : new RequestingUserName(value);

        public override string ToString() => Value;
    }
}
