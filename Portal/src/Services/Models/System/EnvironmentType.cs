/*
 * A closed set of environment constants. The private constructor means only the three static
 * instances below exist, each wrapping its string.
 */
using BrideMex.Common.Util;

namespace Portal.Services.Models.System;

public class EnvironmentType : ConstantValue
{
    private EnvironmentType(string value) : base(value)
    {
    }

    public static readonly EnvironmentType Windows = new("windows");
    public static readonly EnvironmentType Mac = new("mac");
    public static readonly EnvironmentType Teams = new("teams");
}
