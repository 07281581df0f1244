/*
 * Base of string constants: a type declares its known values as public static fields, and
 * ConstantValues looks them up by Value.
 */
namespace BrideMex.Common.Util
{
    public abstract class ConstantValue
    {
        protected ConstantValue(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
