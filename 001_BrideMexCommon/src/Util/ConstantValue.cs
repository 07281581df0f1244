/*
 * Base of string constants: a type declares its known values as public static fields, and
 * ConstantValues looks them up by Value. Equality ignores case, as that lookup does.
 */
namespace BrideMex.Common.Util
{
    public abstract class ConstantValue : IEquatable<ConstantValue>
    {
        protected ConstantValue(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        public bool Equals(ConstantValue? other) =>
            other is not null && other.GetType() == GetType() && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object? obj) => Equals(obj as ConstantValue);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value);

        public override string ToString() => Value;

        public static bool operator ==(ConstantValue? a, ConstantValue? b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ConstantValue? a, ConstantValue? b) => !(a == b);
    }
}
