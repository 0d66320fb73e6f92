/*
 * Holds a material section's id, icon path and name, filled in together by the constructor and
 * freely settable afterwards.
 */
namespace MisaNor.Core.Wrapper.Materials
{
    public class MaterialSectionWrapper
    {
        public string Id { get; set; }
        public string IconPath { get; set; }
        public string Name { get; set; }

        public MaterialSectionWrapper(string id, string iconPath, string name)
        {
            Id = id;
            IconPath = iconPath;
            Name = name;
        }

    }
}
