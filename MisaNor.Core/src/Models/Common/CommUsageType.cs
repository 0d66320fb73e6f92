/*
 * Usage kinds spaced in steps of 10; the zero member Unkown is what an unset field holds.
 */
namespace MisaNor.Core.Models.Common
{
    public enum CommUsageType
    {
        Unkown = 0,
        Default = 10,
        Home = 20,
        NmbDefault = 30,
        MbDefault = 40
    }
}
