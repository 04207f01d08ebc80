// Stand-in for the maker's IPP library: the "job-id" operation attribute.
namespace Evritro.Printing.Ipp.Standard.Operation
{
    public class JobId
    {
        private JobId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static explicit operator JobId(int value) => new JobId(value);

        public override string ToString() => Value.ToString();
    }
}
