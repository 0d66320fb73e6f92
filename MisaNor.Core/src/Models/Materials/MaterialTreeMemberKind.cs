/*
 * Distinguishes sections (0) and groups (1) in a material tree.
 */
namespace MisaNor.Core.Models.Materials
{
    public enum MaterialTreeMemberKind
    {
        Section = 0,
        Group = 1
    }
}
